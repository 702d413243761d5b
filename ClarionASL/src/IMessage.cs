/*
 * Message box abstraction that takes caller-supplied button captions and returns an int.
 */
namespace Clarion.ASL
{
   public interface IMessage
   {
      int Show(string message, string title, string[] buttons);
   }
}
