/*
 * Event data carrying two value-type ids, a field's and a file's, set at construction; Field
 * returns the field id and Changed returns the file id.
 */
using System;

namespace Clarion.Dct
{
    public class FieldChangedEventArgs : EventArgs
    {
        System.ValueType fieldId;
        System.ValueType fileId;

        public FieldChangedEventArgs(System.ValueType fieldId, System.ValueType fileId) :
            base()
        {
            this.fieldId = fieldId;
            this.fileId = fileId;
        }

        public System.ValueType Field { get { return fieldId; } }
        public System.ValueType Changed { get { return fileId; } }
    }
}
