/*
 * Holds the file name and identifier of a serial-letter template reference.
 */
using Cobra.Common.DocumentManagement;

namespace velneVo.SerialDocument
{
    class DocumentReference : IDocumentReference
    {
        public string Filename { get; set; }
        public string Identifier { get; set; }
    }
}
