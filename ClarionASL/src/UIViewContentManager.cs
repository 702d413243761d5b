using System.Windows.Forms;
using ICSharpCode.SharpDevelop.Gui;
using ICSharpCode.Core;

using DataDictionary;

namespace Clarion.ASL
{
}
