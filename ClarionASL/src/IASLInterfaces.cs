using System.Windows.Forms;

using ICSharpCode.Core;

namespace Clarion.ASL
{
}
