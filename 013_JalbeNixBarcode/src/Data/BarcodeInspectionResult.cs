/*
 * Holds one barcode read: the decoded text, the grading, a bit-flag defect code, the timing, the
 * size values and the four corner coordinates. DisplayData and CreateCsvString both turn the
 * defect code into text through ResolveBarcodeError. That method keeps only bits from two masks
 * and names the barcode-error part first, then the detection-logic part.
 */
using AuxiliaryFunctions;
using JalbeNix.Barcode.UI;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.Barcode;

namespace JalbeNix.Barcode.Data {
	public class BarcodeInspectionResult : IBarcodeInspectionResult {
		/// <summary>
		/// Bits in this mask are read as DetectionLogicError values. It is protected so that the
		/// derived viewable result splits codes the same way.
		/// </summary>
		protected const int DetectionLogicErrorMask = 0x300;

		/// <summary>
		/// ResolveBarcodeError names only the bits set in this mask as barcode errors, and drops
		/// other bits from the text.
		/// </summary>
		private const BarcodeDetectionErrorId RelevantBarcodeErrorMask = (BarcodeDetectionErrorId)0x0E00E4FF;

		public string Data { get; set; }
		public string GradingResult { get; set; }
		public BarcodeDetectionErrorId DefectCode { get; set; }
		public double ProcessingTime_ms { get; set; }
		public double Angle { get; set; }
		public LaneImageMask LaneMask { get; set; }
		public double CellSize { get; set; }
		public double ApertureSize { get; set; }
		public double BarcodeWidth { get; set; }
		public double BarcodeHeight { get; set; }
		public double GridSizeX { get; set; }
		public double GridSizeY { get; set; }
		public bool Is1DBarcode { get; set; }
		public double TopLeftX { get; set; }		  
		public double TopLeftY { get; set; }		  
		public double TopRightX { get; set; }		  
		public double TopRightY { get; set; }		  
		public double BottomLeftX { get; set; }	  
		public double BottomLeftY { get; set; }	  
		public double BottomRightX { get; set; }	  
		public double BottomRightY { get; set; }

		public string DisplayData {
			get {
				if (IsEmpty) {
					// An empty Data always shows error text, even for a zero code: Data "" with
					// DefectCode 0 gives just "#".
					return "#" + ResolveBarcodeError(DefectCode);
				}

				string dataResult = Data;
				if (HasError) {
					dataResult = "#" + ResolveBarcodeError(DefectCode);
				}

				if (!string.IsNullOrEmpty(GradingResult)) {
					// Grading is appended after the error text too, so an errored read with
					// grading reads "#<errors>\n[<grading>]".
					dataResult += "\n[" + GradingResult + "]";
				}

				return dataResult;
			}
		}
		public Rectangle InspectedRect { get; set; }
		public IEnumerable<Rectangle> InspectedRects {
			get {
				// Yields exactly one rectangle for callers that expect a sequence of regions.
				yield return InspectedRect;
			}
		}

		public bool HasError => DefectCode > 0;

		public bool IsEmpty => string.IsNullOrEmpty(Data);

		public void Assign(IBarcodeInspectionResult source) {
			// Copies property values from source onto this instance by reflection.
			Reflection.AssignFromOther(source, this);
		}

		/// <summary>
		/// After this, IsEmpty is true and HasError is false.
		/// </summary>
		protected void ClearData() {
			Data = "";
			GradingResult = "";
			DefectCode = 0;
		}

		/// <summary>
		/// Returns "" when neither mask matches. With bits from both masks it returns "&lt;barcode
		/// errors&gt;, &lt;logic errors&gt;".
		/// </summary>
		public static string ResolveBarcodeError(BarcodeDetectionErrorId errorCode) {
			var relevantBarcodeErrors = errorCode & RelevantBarcodeErrorMask;
			string strData = "";
			if (relevantBarcodeErrors > 0) {
				strData = relevantBarcodeErrors.ToString();
			}

			// The logic bits are cut from the raw int and cast to the other enum, so a single code
			// yields names from both enums.
			var relevantDetectionLogicErrors = (DetectionLogicError)((int)errorCode & DetectionLogicErrorMask);
			if (relevantDetectionLogicErrors > 0) {
				if (string.IsNullOrEmpty(strData)) {
					strData = relevantDetectionLogicErrors.ToString();
				} else {
					strData = string.Format("{0}, {1}", strData, relevantDetectionLogicErrors);
				}
			}

			return strData;
		}

		/// <summary>
		/// The builder is a field that is cleared and reused on every call instead of being created
		/// per call.
		/// </summary>
		private StringBuilder m_csvEntry = new StringBuilder();
		public string CreateCsvString(int zoneId) {
			char csvColumnSeperator = ';';
			m_csvEntry.Clear();
			var result = ResolveBarcodeError(DefectCode);
			// The row starts with a separator so it can follow earlier columns: zone 3 with no
			// error, data ABC and no grading gives ";3;;ABC;".
			m_csvEntry.AppendFormat("{0}{1}{2}{3}{4}{5}{6}{7}", csvColumnSeperator, zoneId, csvColumnSeperator,
				result, csvColumnSeperator, Data, csvColumnSeperator, GradingResult);
			return m_csvEntry.ToString();
		}
	}
}
