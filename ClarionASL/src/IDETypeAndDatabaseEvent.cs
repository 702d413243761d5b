/*
 * Declares the COM-visible IDE edition enum, whose explicit values run from 0 to 3, and a delegate
 * raised with a DatabaseEngine.
 */
using System;
using Clarion.FileIO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ICSharpCode.Core;
using ICSharpCode.SharpDevelop;

using DataDictionary;

namespace Clarion.ASL
{
   [Serializable, ComVisible(true)]
   public enum IDEType
   {
      Compilers = 0,
      Professional = 1,
      Enterprise = 2,
      ReportWriter = 3
   }

   [Serializable, ComVisible(true)]
   public delegate void DatabaseEvent(DatabaseEngine db);

}
