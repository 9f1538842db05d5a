/*
 * Extends a WinForms ListView so that each sub-item can be edited in place through popup editors
 * from PsPopups. Pressing F2 starts EditSubItem on the first editable cell of the focused item.
 * EditSubItem then loops: it asks GetSubItemEditorType which editor a cell gets, raises a Before
 * event, opens an edit box or combo popup, raises an After event, and writes the text back.
 * GetNextSubItem then picks the next cell from how the popup closed. While a popup is open, it
 * calls back into Validate and OnListRequired, which raise SubItemValidate and
 * SubItemListRequired. WndProc blocks checkbox state changes on items for which HasCheckBox
 * returns false.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using PsPopups;

namespace Sops
{
  public class EditableListView : ListView, IPsListViewPopupEditClient, IPsListViewPopupComboClient
  {
    #region Win32 structs and enums

    /// <summary>
    /// Standard Win32 message ids; they are used only to compute the reflected notify code below.
    /// </summary>
    enum WindowMessages
    {
      USER    = 0x0400,
      NOTIFY  = 78,
    }

    enum ListViewMessages
    {
      FIRST = 0x1000,
      /// <summary>
      /// LVM_FIRST + 57 is the standard list-view sub-item hit-test message.
      /// </summary>
      SUBITEMHITTEST  = FIRST + 57,
      SETITEM         = FIRST + 76,
    }

    enum ListViewNotifications
    {
      FIRST         = -100,
      LAST          = -199,
      /// <summary>
      /// LVN_FIRST - 0, so -100, is the item-changing notification the list view sends before an
      /// item's state changes.
      /// </summary>
      ITEMCHANGING  = FIRST - 0,
    }

    enum ReflectedMessages
    {
      /// <summary>
      /// WM_USER + 0x1c00 = 0x2000. WinForms sends a WM_NOTIFY back to the child control as 0x2000
      /// + 78 = 0x204E, so WndProc sees the control's own notifications under this code.
      /// </summary>
      _BASE  = (int)WindowMessages.USER + 0x1c00,
      NOTIFY = _BASE +  (int)WindowMessages.NOTIFY,
    }

    enum ListViewHitTestFlags
    {
      NOWHERE         = 0x0001,
      ONITEMICON      = 0x0002,
      ONITEMLABEL     = 0x0004,
      ONITEMSTATEICON = 0x0008,

      /// <summary>
      /// Combines the icon, label and state-icon bits (0x000E), so a single test matches a hit
      /// anywhere on the item.
      /// </summary>
      ONITEM = ONITEMICON | ONITEMLABEL | ONITEMSTATEICON,

      ABOVE   = 0x0008,
      BELOW   = 0x0010,
      TORIGHT = 0x0020,
      TOLEFT  = 0x0040,
    }

    public enum ListViewItemFlags
    {
      TEXT     =	 0x0001,
      IMAGE    =	 0x0002,	
      PARAM    =	 0x0004,	
      STATE    =	 0x0008,	
      INDENT   =	 0x0010,	
      NORECOMPUTE = 0x0800,
      GROUPID      = 0x0100,
      COLUMNS      =  0x0200,
    }

    public enum ListViewItemStates
    {
      FOCUSED     = 0x0001,
      SELECTED    = 0x0002,
      CUT         = 0x0004,
      DROPHILITED = 0x0008,
      GLOW        = 0x0010,
      ACTIVATING  = 0x0020,
      OVERLAYMASK = 0x0F00,
      /// <summary>
      /// Bits 12 to 15 hold the state-image index, and for checkbox list views that index encodes
      /// the check state.
      /// </summary>
      STATEIMAGEMASK = 0xF000,
    }

    struct NMHDR
    {
      public IntPtr	hwndFrom;
      public int		idFrom;
      public int		code;
    };

    /// <summary>
    /// NMLISTVIEW starts with an NMHDR, so WndProc can read the header first and read the full
    /// struct only for the notification it handles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct NMLISTVIEW
    {
      public NMHDR				nmhdr;
      public int			iItem;
      public int			iSubItem;
      public uint			uNewState;
      public uint			uOldState;
      public uint			uChanged;
      public POINTAPI		ptAction;
      public IntPtr	lParam;
    };

    struct POINTAPI
    {
      public POINTAPI(Point p)
      {
        x = p.X;
        y = p.Y;
      }
      public int x, y;
    };

    struct LVHITTESTINFO
    {
      public POINTAPI pt;
      public int flags;
      public int iItem;
      public int iSubItem;
    };

    struct LV_ITEM
    {
      public ListViewItemFlags mask;
      public int iItem;
      public int iSubItem;
      public ListViewItemStates state;
      public ListViewItemStates stateMask;
      public String pszText;
      public int cchTextMax;
      public int iImage;
      public IntPtr lParam;
      public int iIndent;
    };
    #endregion Win32 structs and enums

    #region Win32 API calls
    /// <summary>
    /// With PreserveSig false, a failing HRESULT from the export is thrown as an exception, which
    /// CreatePopupWindowFactory catches.
    /// </summary>
    [DllImport(@"PsPopups.dll", 
      CallingConvention = CallingConvention.StdCall, PreserveSig = false, 
      SetLastError = true,
      ExactSpelling = true, EntryPoint = @"_PsCreatePopupWindowFactory@4")]
    static extern IPsPopupWndFactory CreatePopupWindowFactoryAPI();

    /// <summary>
    /// The struct is passed by ref so the control can write its results back into it.
    /// </summary>
    [DllImport("user32.dll")]
    static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref LVHITTESTINFO lParam);

    [DllImport("user32.dll")]
    static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref LV_ITEM lParam);
    #endregion Win32 API calls

    public EditableListView() : base()
    {
      m_StartEditOnClick = false;
    }

    /// <summary>
    /// BeginUpdate and EndUpdate suppress repainting while the indent changes.
    /// </summary>
    protected void SetIndentation(ListViewItem item, int indent)
    {
      BeginUpdate();
      item.IndentCount = indent;
      EndUpdate();
    }

    /// <summary>
    /// The default lets every item toggle its checkbox. Return false in an override to make WndProc
    /// veto check changes for that item.
    /// </summary>
    protected virtual bool HasCheckBox(ListViewItem item)
    {
      return true;
    }

    /// <summary>
    /// When a pending change alters the state-image bits of an item that is out of range or has no
    /// checkbox, WndProc sets Result to a nonzero value, which tells the list view to refuse the
    /// change. It then skips base.WndProc so that WinForms does not overwrite that Result; every
    /// other message goes to the base.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      bool doDefaultProcessing = false;

      if (m.Msg == (int)ReflectedMessages.NOTIFY)
      {
        NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));
        if (nmhdr.code == (int)ListViewNotifications.ITEMCHANGING)
        {
          NMLISTVIEW nmlv = (NMLISTVIEW)m.GetLParam(typeof(NMLISTVIEW));
          // For example, unchecked (image 1, 0x1000) becoming checked (image 2, 0x2000) gives
          // different masked values, so only check toggles reach the HasCheckBox test.
          if ((nmlv.uNewState & (uint)ListViewItemStates.STATEIMAGEMASK) != 
            (nmlv.uOldState & (uint)ListViewItemStates.STATEIMAGEMASK))
          {
            if (nmlv.iItem >= Items.Count || !HasCheckBox(Items[nmlv.iItem]))
            {
              m.Result = new IntPtr(-1);
              doDefaultProcessing = true;
            }
          }
        }
      }

      if (!doDefaultProcessing)
        base.WndProc(ref m);
    }

    /// <summary>
    /// Records whether a left press landed on an item that was already selected. The position comes
    /// from Control.MousePosition rather than from e.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      m_StartEditOnClick = false;
      if (e.Button == MouseButtons.Left)
      {
        ListViewItem item = GetItemAt(PointToClient(Control.MousePosition));
        if (item != null && item.Selected)
          m_StartEditOnClick = true;
      }
      base.OnMouseDown(e);
    }

    /// <summary>
    /// F2 scans the focused item's columns from 0 and skips any whose type is None or
    /// ReadOnlyEditBox. For example, types [ReadOnlyEditBox, None, EditBox] start the edit at
    /// column 2. If no column is editable, nothing happens.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown (e);
      if (e.KeyCode == Keys.F2 && FocusedItem != null)
      {
        int columnIdx = 0;
        ListViewItem item = FocusedItem;

        while (columnIdx < item.SubItems.Count && SubItemEditorType(item, columnIdx) 
          <= EditorType.ReadOnlyEditBox)
          columnIdx++;

        if (columnIdx < item.SubItems.Count)
          EditSubItem(item, columnIdx);
      }
    }

    #region Events raised when an item editing occurs
    /// <summary>
    /// The order of these values matters, because OnKeyDown tests for values less than or equal to
    /// ReadOnlyEditBox.
    /// </summary>
    public enum EditorType
    {
      None = 0,
      ReadOnlyEditBox,
      EditBox,
      ComboBox,
    }

    /// <summary>
    /// Column is a sub-item index, where 0 is the item's own text.
    /// </summary>
    public class SubItemEventArgs : EventArgs
    {
      public SubItemEventArgs(ListViewItem item, int column)
      {
        m_Item = item;
        m_Column = column;
      }

      public ListViewItem Item
      {
        get { return m_Item; }
      }

      public int Column
      {
        get { return m_Column; }
      }

      ListViewItem m_Item;
      int m_Column;
    }

    /// <summary>
    /// Starts as EditBox. Handlers may change it, and None ends an editing session at that cell.
    /// </summary>
    public class GetSubItemEditorTypeEventArgs : SubItemEventArgs
    {
      public GetSubItemEditorTypeEventArgs(EditorType editorType, ListViewItem item, int column)
        : base(item, column)
      {
        m_EditorType = editorType;
      }

      public EditorType EditorType
      {
        get { return m_EditorType; }
        set { m_EditorType = value; }
      }

      EditorType m_EditorType;
    }

    /// <summary>
    /// Before an edit, handlers may replace the text shown in the popup. After an edit, the value
    /// left in Text is what gets stored in the sub-item.
    /// </summary>
    public class SubItemEditEventArgs : SubItemEventArgs
    {
      public SubItemEditEventArgs(String text, ListViewItem item, int column)
        : base(item, column)
      {
        m_Text = text;
      }

      public String Text
      {
        get { return m_Text; }
        set { m_Text = value; }
      }

      string m_Text;
    }

    /// <summary>
    /// A handler sets Cancel to reject the popup's text, and may move the selection range the popup
    /// should show.
    /// </summary>
    public class SubItemValidateEventArgs : SubItemEventArgs
    {
      public SubItemValidateEventArgs(String text, bool cancel, int selBegin, int selEnd, ListViewItem item, int column)
        : base(item, column)
      {
        m_Text = text;
        m_SelBegin = selBegin;
        m_SelEnd = selEnd;
      }

      public String Text
      {
        get { return m_Text; }
        set { m_Text = value; }
      }

      public int SelBegin
      {
        get { return m_SelBegin; }
        set { m_SelBegin = value; }
      }

      public int SelEnd
      {
        get { return m_SelEnd; }
        set { m_SelEnd = value; }
      }

      public bool Cancel
      {
        get { return m_Cancel; }
        set { m_Cancel = value; }
      }

      string m_Text;
      int m_SelBegin, m_SelEnd;
      bool m_Cancel;
    }

    /// <summary>
    /// Handlers fill List with choices and may set CurrentId to the choice that starts out
    /// selected.
    /// </summary>
    public class SubItemListRequiredEventArgs : SubItemEventArgs
    {
      public SubItemListRequiredEventArgs(IPsComboListFiller list, int currentId, ListViewItem item, int column)
        : base(item, column)
      {
        m_List = list;
        m_CurrentId = currentId;
      }

      public IPsComboListFiller List
      {
        get { return m_List; }
      }

      public int CurrentId
      {
        get { return m_CurrentId; }
        set { m_CurrentId = value; }
      }

      IPsComboListFiller m_List;
      int m_CurrentId;
    }

    public class SubItemSelectFromListEventArgs : SubItemEventArgs
    {
      public SubItemSelectFromListEventArgs(String text, int id, ListViewItem item, int column)
        : base(item, column)
      {
        m_Text = text;
        m_Id = id;
      }

      public String Text
      {
        get { return m_Text; }
        set { m_Text = value; }
      }

      public int Id
      {
        get { return m_Id; }
        set { m_Id = value; }
      }

      String m_Text;
      int m_Id;
    }

    public delegate void GetSubItemEditorTypeEventHandler(object sender, GetSubItemEditorTypeEventArgs e);
    public delegate void BeforeSubItemEditEventHandler(object sender, SubItemEditEventArgs e);
    public delegate void SubItemValidateEventHandler(object sender, SubItemValidateEventArgs e);
    public delegate void AfterSubItemEditEventHandler(object sender, SubItemEditEventArgs e);
    public delegate void SubItemListRequiredEventHandler(object sender, SubItemListRequiredEventArgs e);
    public delegate void BeforeSubItemSelectFromListEventHandler(object sender, SubItemSelectFromListEventArgs e);
    public delegate void AfterSubItemSelectFromListEventHandler(object sender, SubItemSelectFromListEventArgs e);

    public event GetSubItemEditorTypeEventHandler GetSubItemEditorType;
    public event BeforeSubItemEditEventHandler BeforeSubItemEdit;
    public event SubItemValidateEventHandler SubItemValidate;
    public event AfterSubItemEditEventHandler AfterSubItemEdit;
    public event SubItemListRequiredEventHandler SubItemListRequired;
    public event BeforeSubItemSelectFromListEventHandler BeforeSubItemSelectFromList;
    public event AfterSubItemSelectFromListEventHandler AfterSubItemSelectFromList;

    /// <summary>
    /// Each On* method raises its event only when a handler is attached. Subclasses can override
    /// these methods to handle editing without subscribing.
    /// </summary>
    protected virtual void OnGetSubItemEditorType(GetSubItemEditorTypeEventArgs e)
    {
      if (GetSubItemEditorType != null)
        GetSubItemEditorType(this, e);
    }

    protected virtual void OnBeforeSubItemEdit(SubItemEditEventArgs e)
    {
      if (BeforeSubItemEdit != null)
        BeforeSubItemEdit(this, e);
    }

    protected virtual void OnSubItemValidate(SubItemValidateEventArgs e)
    {
      if (SubItemValidate != null)
        SubItemValidate(this, e);
    }

    protected virtual void OnAfterSubItemEdit(SubItemEditEventArgs e)
    {
      if (AfterSubItemEdit != null)
        AfterSubItemEdit(this, e);
    }

    protected virtual void OnSubItemListRequired(SubItemListRequiredEventArgs e)
    {
      if (SubItemListRequired != null)
        SubItemListRequired(this, e);
    }

    protected virtual void OnBeforeSubItemSelectFromList(SubItemSelectFromListEventArgs e)
    {
      if (BeforeSubItemSelectFromList != null)
        BeforeSubItemSelectFromList(this, e);
    }

    protected virtual void OnAfterSubItemSelectFromList(SubItemSelectFromListEventArgs e)
    {
      if (AfterSubItemSelectFromList != null)
        AfterSubItemSelectFromList(this, e);
    }
    #endregion Events raised when an item editing occurs

    #region Implementation
    ListViewItem GetItemAt(Point p)
    {
      return GetItemAt(p.X, p.Y);
    }

    /// <summary>
    /// Fills info with the item and sub-item under info.pt and returns the item index, or -1 if
    /// there is none.
    /// </summary>
    int SubItemHitTest(ref LVHITTESTINFO info)
    {
      return SendMessage(Handle, (int)ListViewMessages.SUBITEMHITTEST, 0, ref info);
    }

    /// <summary>
    /// The caller must ensure FocusedItem is not null; OnKeyDown checks this before calling.
    /// Selection and focus are cleared while popups are open and are restored on the last cell
    /// visited.
    /// </summary>
    void EditSubItem(ListViewItem item, int columnIdx)
    {
      ListViewItem nextItem = item;
      bool doEdit = true;

      SelectedItems.Clear();
      FocusedItem.Focused = false;

      while (doEdit)
      {
        int editColumnIndex = columnIdx;

        // The cell is clamped to the item's last sub-item. For example, columnIdx 4 on an item
        // with 3 sub-items edits index 2. columnIdx itself keeps 4, so moving Up or Down to a
        // wider row returns to column 4.
        if (editColumnIndex >= nextItem.SubItems.Count)
          editColumnIndex = nextItem.SubItems.Count - 1;

        EditorType editorType = SubItemEditorType(nextItem, editColumnIndex);
        // A None cell ends the loop at once without opening a popup.
        if (editorType == EditorType.None)
          doEdit = false;
        else if (editorType == EditorType.ReadOnlyEditBox || editorType == EditorType.EditBox)
        {
          SubItemEditEventArgs ea = new SubItemEditEventArgs(nextItem.SubItems[editColumnIndex].Text,
            nextItem, editColumnIndex);
          OnBeforeSubItemEdit(ea);
          
          String subItemText = ea.Text;
          IPsPopupWndFactory factory = CreatePopupWindowFactory();
          // Passing this makes the popup call Validate on this control. subItemText receives the
          // text as it stands when the popup closes.
          PsPopupResultType result = factory.EditListViewSubItemText((int)Handle, 
            nextItem.Index, editColumnIndex, 
            this, editorType == EditorType.ReadOnlyEditBox, ref subItemText);

          // Any result except cancel commits the text, including moves such as Up or Next.
          // Read-only boxes never write.
          if (result != PsPopupResultType.ptpCanceled && editorType != EditorType.ReadOnlyEditBox)
          {
            ea = new SubItemEditEventArgs(subItemText, nextItem, editColumnIndex);
            OnAfterSubItemEdit(ea);
            nextItem.SubItems[editColumnIndex].Text = ea.Text;
          }
          doEdit = GetNextSubItem(ref nextItem, editColumnIndex, 
            ref columnIdx, result);
        }
        else if (editorType == EditorType.ComboBox)
        {
          SubItemSelectFromListEventArgs ea = new SubItemSelectFromListEventArgs(nextItem.SubItems[editColumnIndex].Text, -1,
            nextItem, editColumnIndex);
          OnBeforeSubItemSelectFromList(ea);
          String subItemText = ea.Text;
          int currentId = ea.Id;
          IPsPopupWndFactory factory = CreatePopupWindowFactory();
          // currentId starts at the Id left by the Before handler (-1 by default). The popup fills
          // its list through OnListRequired and returns the chosen id and text.
          PsPopupResultType result = factory.SelectListViewSubItemText((int)Handle, 
            nextItem.Index, editColumnIndex, 
            this, true, ref currentId, ref subItemText);

          if (result != PsPopupResultType.ptpCanceled && editorType != EditorType.ReadOnlyEditBox)
          {
            ea = new SubItemSelectFromListEventArgs(subItemText, currentId, nextItem, editColumnIndex);
            OnAfterSubItemSelectFromList(ea);
            nextItem.SubItems[editColumnIndex].Text = ea.Text;
          }

          doEdit = GetNextSubItem(ref nextItem, editColumnIndex, ref columnIdx, result);
        }
      }
      // Marks the last cell's item as selected and focused again, whether editing ended by cancel,
      // accept or a None cell.
      nextItem.Selected = true;
      nextItem.Focused = true;
    }

    /// <summary>
    /// Cancel and accept stop editing. Up and Down change the row but keep columnIdx. Next and
    /// Previous step through columns and wrap across rows. For example, with 3 sub-items, Next from
    /// column 2 of row 0 goes to row 1, column 0. At the first or last row a move is ignored, so
    /// the same cell opens again. Any other result also reopens the same cell.
    /// </summary>
    bool GetNextSubItem(ref ListViewItem item, int editColumnIndex, ref int columnIdx, 
      PsPopupResultType result)
    {
      bool doEdit = true;

      if (result == PsPopupResultType.ptpCanceled || result == PsPopupResultType.ptpAccepted)
        doEdit = false;
      else
      {
        int itemIndex = item.Index;

        switch (result)
        {
        case PsPopupResultType.ptpUp:
          if (itemIndex > 0)
            itemIndex--;
          break;
        case PsPopupResultType.ptpDown:
          if (itemIndex < Items.Count - 1)
            itemIndex++;
          break;
        case PsPopupResultType.ptpNext:
          if (editColumnIndex < item.SubItems.Count - 1)
            columnIdx = editColumnIndex + 1;
          else if (itemIndex < Items.Count - 1)
          {
            itemIndex++;
            columnIdx = 0;
          }
          break;          
        case PsPopupResultType.ptpPrevious:
          if (editColumnIndex > 0)
            columnIdx = editColumnIndex - 1;
          else if (itemIndex > 0)
          {
            itemIndex--;
            // This uses the column count, not the previous item's sub-item count; EditSubItem
            // clamps the index if that item has fewer sub-items.
            columnIdx = Columns.Count - 1;
          }
          break;          
        }
        if (itemIndex != item.Index)
          item = Items[itemIndex];
      }
      return doEdit;
    }

    /// <summary>
    /// With no handler attached, every cell gets an EditBox.
    /// </summary>
    EditorType SubItemEditorType(ListViewItem item, int columnIdx)
    {
      GetSubItemEditorTypeEventArgs e = new GetSubItemEditorTypeEventArgs(EditorType.EditBox, 
        item, columnIdx);
      OnGetSubItemEditorType(e);
      return e.EditorType;
    }
    #endregion Implementation

    #region IPsListViewPopupEditClient Members

    /// <summary>
    /// Called by the open popup while the user is editing. A row outside Items throws. The method
    /// returns false when a handler set Cancel, and passes any adjusted selection back through the
    /// ref arguments.
    /// </summary>
    public bool Validate(int row, int column, String text, ref int selBegin, ref int selEnd)
    {
      SubItemValidateEventArgs e = new SubItemValidateEventArgs(text, false, selBegin, selEnd, 
        Items[row], column);
      OnSubItemValidate(e);
      selBegin = e.SelBegin;
      selEnd = e.SelEnd;
      return !e.Cancel;
    }


    #endregion

    #region IPsListViewPopupComboClient Members

    /// <summary>
    /// Called by a combo popup when it needs its list. The handler's CurrentId is passed back to
    /// the popup through the ref argument.
    /// </summary>
    public void OnListRequired(int row, int column, IPsComboListFiller list, ref int currentId)
    {
      SubItemListRequiredEventArgs e = new SubItemListRequiredEventArgs(list, currentId,
        Items[row], column);
      OnSubItemListRequired(e);
      currentId = e.CurrentId;
    }

    #endregion

    /// <summary>
    /// Tries the PsPopups.dll export first. If the export throws for any reason, it falls back to
    /// creating PsPopupWndFactoryClass directly. A new factory is made for each popup.
    /// </summary>
    static PsPopups.IPsPopupWndFactory CreatePopupWindowFactory()
    {
      PsPopups.IPsPopupWndFactory factory = null;
      try
      {
        factory = CreatePopupWindowFactoryAPI();
      }
      catch (Exception)
      {
        factory = new PsPopups.PsPopupWndFactoryClass();
      }
      return factory;
    }

    bool m_StartEditOnClick;
  }
}
