/*
 * Declares the popup result kinds and the interfaces between the popup factory and its callers,
 * who validate edited text or fill the choice list.
 */
using System;

namespace PsPopups
{
	public enum PsPopupResultType
	{
		ptpCanceled,
		ptpAccepted,
		ptpUp,
		ptpDown,
		ptpNext,
		ptpPrevious,
	}

	public interface IPsListViewPopupEditClient
	{
		/// <summary>
		/// Return false to refuse; on return the factory selects the selBegin to selEnd range,
		/// which starts as the whole text.
		/// </summary>
		bool Validate(int row, int column, string text, ref int selBegin, ref int selEnd);
	}

	public interface IPsComboListFiller
	{
		void AddItem(int id, string text);
	}

	public interface IPsListViewPopupComboClient
	{
		void OnListRequired(int row, int column, IPsComboListFiller list, ref int currentId);
	}

	public interface IPsPopupWndFactory
	{
		PsPopupResultType EditListViewSubItemText(int hwnd, int row, int column,
			IPsListViewPopupEditClient client, bool readOnly, ref string text);

		PsPopupResultType SelectListViewSubItemText(int hwnd, int row, int column,
			IPsListViewPopupComboClient client, bool readOnly, ref int id, ref string text);
	}
}
