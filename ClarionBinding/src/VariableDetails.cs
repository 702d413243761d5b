/*
 * Holds a value string, a description string and a display flag as public fields, with no
 * behaviour.
 */
using ClarionDL;
using ICSharpCode.TextEditor;

namespace ClarionBinding
{
    class VariableDetails
    {
        public string value;
        public string description;
        public bool display;

        public VariableDetails()
        {
        }
    }
}
