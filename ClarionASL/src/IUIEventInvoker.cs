/*
 * Fires a UI control event with one of several payload shapes that mirror the UIEventTypes
 * members: none, one or two ints, one or two strings, an int plus a string, or a binding.
 */
namespace Clarion.ASL
{
   public interface IUIEventInvoker
   {
      void Fire(UIControlEvents ev);
      void FireLong(UIControlEvents ev, int v);
      void FireLong2(UIControlEvents ev, int v1, int v2);
      void FireString(UIControlEvents ev, string s);
      void FireString2(UIControlEvents ev, string s1, string s2);
      void FireLongString(UIControlEvents ev, int v, string s);
      void FireBinding(UIControlEvents ev, UINetBinding b);
   }
}
