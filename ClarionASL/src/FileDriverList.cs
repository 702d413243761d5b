/*
 * Callback interfaces notified as native file drivers and data dictionaries are added or removed;
 * each method receives a raw native pointer to the affected object. Both interfaces are internal,
 * so only code in this assembly can implement them.
 */
using System.Resources;

using ICSharpCode.SharpDevelop.Internal.Parser;
using ICSharpCode.SharpDevelop.Internal.Project;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;


using Clarion.FileIO;
using System.Windows.Forms;
using Clarion.Compiler.Forms;

namespace Clarion.ASL
{
   internal interface IFileDriverListCB
   {
      unsafe void DriverAdded(__Clarion.IFileDriver * driver);
      unsafe void DriverBeingRemoved(__Clarion.IFileDriver * driver);
   }

   internal interface IDatabaseEngineListCB
   {
      unsafe void DatabaseAdded(__Clarion.IDataDictionary * dd);
      unsafe void DatabaseBeingRemoved(__Clarion.IDataDictionary * dd);
   }
}
