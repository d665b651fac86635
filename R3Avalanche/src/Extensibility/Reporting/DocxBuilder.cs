/*
 * Adds content to the main part of a Word document. An image is encoded as PNG into a newly added
 * image part, and then a drawing element for it is built and returned. Element insertion is passed
 * on to a shared writer.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using OfficeDocumentGenerator;
using R3.Avalanche.Extensibility.Reporting.Docx;

namespace R3.Avalanche.Extensibility.Reporting
{
	public class DocxBuilder : IDocumentBuilder
	{
		private readonly WordprocessingDocument _docx;
		private readonly MainDocumentPart _mainDocumentPart;

		public DocxBuilder(WordprocessingDocument docx)
		{
			_docx = docx;
			_mainDocumentPart = _docx.MainDocumentPart;
		}

		public OpenXmlElement AddImageToDocument(Image image, SizeF imageSize)
		{
			var imagePart = _mainDocumentPart.AddImagePart(ImagePartType.Png);
			using (var stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				stream.Flush();
				// Save leaves the stream positioned at its end, and FeedData copies from the
				// current position. Without rewinding here, the image part would receive no bytes.
				stream.Position = 0;
				imagePart.FeedData(stream);
			}

			return Office2007DocumentWriter.WriteImage(_mainDocumentPart, image, "Whiteboard Snapshot", imageSize);
		}

		public void InsertElement(OpenXmlElement field, OpenXmlElement substitutedContent)
		{
			SimpleDocxWriter.InsertElement(_mainDocumentPart, field, substitutedContent);
		}
	}
}
