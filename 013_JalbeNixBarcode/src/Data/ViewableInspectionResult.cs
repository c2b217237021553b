/*
 * Extends the barcode result with the repeat, roll ticket, defect matrix and database fields used
 * by variable-data viewers. DefectDescription splits the code with the same 0x300 mask as the base
 * class. Unlike ResolveBarcodeError, it keeps every non-logic bit and joins the two parts with
 * "|". DefectType exposes the code as a raw uint.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.VariableData;
using TubeContracts.QLink;

namespace JalbeNix.Barcode.Data {
	public class ViewableInspectionResult : BarcodeInspectionResult, IViewableVariableDataInspectionResult, IVDPResult {
		public int ID { get; set; }
		public int Repeat { get; set; }
		public IRollTicketInfo RollTicket { get; set; }
		public ILaneImageDefectMatrix DefectMatrix { get; set; }
		/// <summary>
		/// A zero barcode code still counts as a defect when the database add result is nonzero.
		/// </summary>
		public bool IsDefect => DefectCode > 0 || DatabaseResult != 0;
			
		public VDPAddResult DatabaseResult { get; set; }
		public string DefectDescription {
			get {
				// The complement of the logic mask keeps all remaining bits, not only the base
				// class's relevant set.
				BarcodeDetectionErrorId relevantBarcodeErrors = DefectCode & ~(BarcodeDetectionErrorId)DetectionLogicErrorMask;
				DetectionLogicError relevantDetectionLogicErrors = (DetectionLogicError)((int)DefectCode & DetectionLogicErrorMask);
				if (relevantDetectionLogicErrors != 0 && relevantBarcodeErrors != 0) {
					return relevantBarcodeErrors.ToString() + "|" + relevantDetectionLogicErrors.ToString();
				}

				// With no logic bit set, the barcode part is returned even when it is zero.
				if (relevantDetectionLogicErrors == 0) {
					return relevantBarcodeErrors.ToString();
				}

				return relevantDetectionLogicErrors.ToString();
			}
		}
			
		public uint DefectType {
			get => (uint) DefectCode ;
			set => DefectCode = (BarcodeDetectionErrorId)value ;
		}
		public string TypeName => "Barcode";
		public ZoneTypes ZoneType => ZoneTypes.Barcode;
		public InspectionDefectType InspectionDefectType => InspectionDefectType.BarcodeDefect;

		/// <summary>
		/// Sources that are not a BarcodeInspectionResult leave this instance unchanged. Only the
		/// fields below are copied, so geometry, angle and timing keep their current values.
		/// </summary>
		public void Assign(IViewableVariableDataInspectionResult source) {
			var barcodeSource = source as BarcodeInspectionResult;
			if (barcodeSource == null) {
				return;
			}

			ID = source.ID;
			Repeat = source.Repeat;
			RollTicket = source.RollTicket;
			DefectMatrix = source.DefectMatrix ;
			DatabaseResult = source.DatabaseResult;
			Data = barcodeSource.Data;
			this.DefectCode = barcodeSource.DefectCode ;
			GradingResult = barcodeSource.GradingResult;
		}
	}
}
