/*
 * Holds the file name and identifier of a serial-letter template reference.
 */
using Cobra.Common.DocumentManagement;

namespace velneVo.SerialDocument
{
    /// <summary>
    /// Referenz auf ein Dokument bzw. eine Vorlage für Serienbriefe.
    /// </summary>
    class DocumentReference : IDocumentReference
    {
        /// <summary>
        /// Gets or sets the filename for the VOI document or template.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Gets or sets the VOI IDA.
        /// </summary>
        public string Identifier { get; set; }
    }
}
