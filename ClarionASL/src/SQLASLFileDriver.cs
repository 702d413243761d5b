using Clarion.FileIO;
using ICSharpCode.SharpDevelop;

namespace Clarion.ASL
{
}
