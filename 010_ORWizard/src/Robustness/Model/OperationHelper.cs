/*
 * Converts between ERobustnessOperation values and their comparison symbols in both directions.
 * Name exposes the symbol for the wrapped operation.
 */
using ORWizard.Robustness.Enums;
namespace ORWizard.Robustness.Model
{
	public class OperationHelper
	{
		public ERobustnessOperation Operation { get; private set; }
		public string Name
		{
			get { return GetTextByOperation(Operation); }
		}
		public OperationHelper(ERobustnessOperation operation)
		{
			Operation = operation;
		}

		public static string GetTextByOperation(ERobustnessOperation operation)
		{
			// Any operation not listed below gives an empty string.
			string symbolByOperation = "";
			switch (operation)
			{
				case ERobustnessOperation.More: symbolByOperation = ">"; break;
				case ERobustnessOperation.MoreEqually: symbolByOperation = "≥"; break;
				case ERobustnessOperation.Less: symbolByOperation = "<"; break;
				case ERobustnessOperation.LessEqually: symbolByOperation = "≤"; break;
				case ERobustnessOperation.Equally: symbolByOperation = "="; break;
			}
			return symbolByOperation;
		}

		public static ERobustnessOperation? GetOperationByText(string text)
		{
			// Any text other than the five symbols gives null, so callers must check before using
			// the result. The five symbols round-trip with GetTextByOperation.
			ERobustnessOperation? operation = null;
			switch (text)
			{
				case ">": operation = ERobustnessOperation.More; break;
				case "≥": operation = ERobustnessOperation.MoreEqually; break;
				case "<": operation = ERobustnessOperation.Less; break;
				case "≤": operation = ERobustnessOperation.LessEqually; break;
				case "=": operation = ERobustnessOperation.Equally; break;
			}
			return operation;
		}
	}
}
