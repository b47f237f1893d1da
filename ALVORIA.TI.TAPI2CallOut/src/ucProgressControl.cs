/*
 * A user control that shows a row of numbered step items inside pnlSteps. Every item gets an index
 * above lastIndex, either the next number or a larger explicit one, so indices stay unique and
 * increasing. Items can be added visible or hidden. OnStepActivated fires when a visible item is
 * added or a hidden one is shown by EnsureItemVisible. RemoveItem removes an item by its index
 * and, when it was the newest, lowers lastIndex so that index can be reused.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ALVORIA.TI.TAPI2CallOut
{
  [Serializable()]
  public partial class ucProgressControl : UserControl
  {
    public ucProgressControl()
    {
      InitializeComponent();
    }

    public delegate void stepDisplayedEvent(ucProgressItem inStep);
    private event stepDisplayedEvent stepActivated = null;
    public event stepDisplayedEvent OnStepActivated
    {
      add { stepActivated += value; }
      remove { stepActivated -= value; }
    }

    #region Members
    private List<ucProgressItem> progressItems = null;
    /// <summary>
    /// The highest index handed out so far; -1 means the first automatic index will be 0.
    /// </summary>
    private int lastIndex = -1;

    public int LastIndex
    {
      get { return lastIndex; }
      set { lastIndex = value; }
    }

    /// <summary>
    /// Setting a new list doesn't change the controls already in pnlSteps; only AddItem,
    /// AddHiddenItem and RemoveItem keep the list and the panel in step.
    /// </summary>
    public List<ucProgressItem> ProgressItem
    {
      get
      {
        if (progressItems == null)
          progressItems = new List<ucProgressItem>();
        return progressItems;
      }
      set { progressItems = value; }
    }

    #endregion

    public ucProgressItem AddItem(string inText)
    {
      return AddItem(inText, -1, null);
    }
    public ucProgressItem AddItem(string inText, int inIndex)
    {
      return AddItem(inText, inIndex, null);
    }
    public ucProgressItem AddItem(string inText, int inIndex, object inTag)
    {
      // Example with lastIndex 2: index -1 gives 3, index 5 gives 5 and the next automatic index
      // is 6, and index 2 or lower returns null without adding anything.
      if (inIndex == -1)
        lastIndex++;
      else if (inIndex <= lastIndex)
      {
        return null;
      }
      else
        lastIndex = inIndex;

      ucProgressItem item = new ucProgressItem();
      item.Text = inText;
      item.Index = lastIndex;
      item.Tag = inTag;
      item.Dock = DockStyle.Left;

      ProgressItem.Add(item);
      pnlSteps.Controls.Add(item);
      // Moving the new control to the front of the z-order makes it dock last, so with
      // DockStyle.Left it appears to the right of earlier steps.
      pnlSteps.Controls.SetChildIndex(item, 0);
      // Subscribers are notified only for visible items; hidden items notify later through
      // EnsureItemVisible.
      if (stepActivated != null) stepActivated(item);
      return item;
    }

    public ucProgressItem AddHiddenItem(string inText)
    {
      return AddHiddenItem(inText, -1, null);
    }
    public ucProgressItem AddHiddenItem(string inText, int inIndex)
    {
      return AddHiddenItem(inText, inIndex, null);
    }
    /// <summary>
    /// Same indexing rules as AddItem, but the item starts hidden and no OnStepActivated event is
    /// raised here.
    /// </summary>
    public ucProgressItem AddHiddenItem(string inText, int inIndex, object inTag)
    {
      if (inIndex == -1)
        lastIndex++;
      else if (inIndex <= lastIndex)
      {
        return null;
      }
      else
        lastIndex = inIndex;

      ucProgressItem item = new ucProgressItem();
      item.Text = inText;
      item.Index = lastIndex;
      item.Tag = inTag;
      item.Dock = DockStyle.Left;
      item.Visible = false;
      ProgressItem.Add(item);
      pnlSteps.Controls.Add(item);
      pnlSteps.Controls.SetChildIndex(item, 0);
      return item;
    }

    public void EnsureItemVisible(int inIndex)
    {
      foreach (ucProgressItem item in ProgressItem)
      {
        if (item.Index == inIndex)
        {
          // Raises the event only when the item actually changes from hidden to visible, so
          // repeated calls don't notify twice.
          if (!item.Visible)
          {
            item.Visible = true;
            if (stepActivated != null) stepActivated(item);
          }
        }
      }
    }

    public void EnsureItemVisible(ucProgressItem inProgressItem)
    {
      EnsureItemVisible(inProgressItem.Index);
    }

    public void RemoveItem(int inIndex)
    {
      ucProgressItem myItem = null;
      // If several items share the index, the last one in the list is removed.
      foreach (ucProgressItem item in ProgressItem)
      {
        if (item.Index == inIndex)
        {
          myItem = item;
        }
      }
      if (myItem != null)
      {
        pnlSteps.Controls.Remove(myItem);
        ProgressItem.Remove(myItem);
        // Only removing the last item frees its index, so an automatic index never repeats one
        // still in use.
        if (myItem.Index == lastIndex)
          lastIndex--;
        // Removing items 5 from steps 0, 1 and 5 sets lastIndex to 4, so the next automatic index
        // is 5 again.
        myItem.Dispose();
      }
    }
  }
}
