/*
 * Builds a vertical list of check steps, each row holding a caption, a result label and a hidden
 * action button. The container creates rows through AddItem and stacks them below the optional
 * header by their count. It relays each row's button click as OnButtonClicked, carrying that row.
 * RunTests runs chosen rows in the given order, and each row calls a parameterless bool method by
 * name on its own test object, then colours its result.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ALVORIA.TI.TAPI2CallOut.UserControls
{
  /// <summary>
  /// One check step: its text, its result and the button that moves the check on.
  /// </summary>
  public class ucCheckItem : UserControl
  {
    private readonly Label lblText = new Label();
    private readonly Label lblResult = new Label();
    private readonly Button btnAction = new Button();
    /// <summary>
    /// Object the step's method is called on. When it is null, GetType throws inside RunTest's try,
    /// so the step reports failed.
    /// </summary>
    private object testInstance;
    private string methodName;

    public event EventHandler ButtonClicked;

    public ucCheckItem(string inText, object inTestInstance, string inMethodName)
    {
      testInstance = inTestInstance;
      methodName = inMethodName;
      Height = 28;
      lblText.SetBounds(4, 6, 200, 18);
      lblText.Text = inText;
      lblResult.SetBounds(206, 6, 70, 18);
      btnAction.SetBounds(280, 2, 90, 24);
      btnAction.Text = "Continue";
      btnAction.Visible = false;
      // The anonymous handler re-raises the inner button's click as ButtonClicked with this row as
      // sender, so listeners never touch the button itself.
      btnAction.Click += delegate { if (ButtonClicked != null) ButtonClicked(this, EventArgs.Empty); };
      Controls.AddRange(new Control[] { lblText, lblResult, btnAction });
    }

    public bool IsButtonVisible
    {
      get { return btnAction.Visible; }
      set { btnAction.Visible = value; }
    }

    public string ButtonText
    {
      get { return btnAction.Text; }
      set { btnAction.Text = value; }
    }

    public object TestInstance
    {
      get { return testInstance; }
      set { testInstance = value; }
    }

    /// <summary>
    /// Calls the step's bool method on its test instance by name and shows passed or failed; a
    /// method that throws, or none to call, fails.
    /// </summary>
    public bool RunTest()
    {
      bool passed;
      try
      {
        // GetMethod with EmptyTypes matches only a public method taking no parameters. A missing
        // name gives null, and a return value that is not a bool fails the cast; both end in the
        // catch.
        passed = (bool)testInstance.GetType().GetMethod(methodName, System.Type.EmptyTypes).Invoke(testInstance, null);
      }
      catch
      {
        passed = false;
      }
      lblResult.Text = passed ? "passed" : "failed";
      lblResult.ForeColor = passed ? Color.Green : Color.Red;
      return passed;
    }
  }

  /// <summary>
  /// The list of check steps, with an optional header and footer.
  /// </summary>
  public class ucCheckItemContainer : UserControl
  {
    public delegate void ButtonEvent(ucCheckItem item);
    public event ButtonEvent OnButtonClicked;

    private ArrayList items = new ArrayList();
    private readonly Label lblHeader = new Label();
    private readonly Panel pnlFooter = new Panel();

    public ucCheckItemContainer()
    {
      lblHeader.Dock = DockStyle.Top;
      pnlFooter.Dock = DockStyle.Bottom;
      pnlFooter.Height = 20;
      Controls.AddRange(new Control[] { lblHeader, pnlFooter });
    }

    public ArrayList Items
    {
      get { return items; }
      set { items = value; }
    }

    public string Header
    {
      get { return lblHeader.Text; }
      set { lblHeader.Text = value; }
    }

    public bool ShowHeader
    {
      get { return lblHeader.Visible; }
      set { lblHeader.Visible = value; }
    }

    public bool ShowFooter
    {
      get { return pnlFooter.Visible; }
      set { pnlFooter.Visible = value; }
    }

    public ucCheckItem AddItem(string inText, object inTestInstance, string inMethodName)
    {
      ucCheckItem item = new ucCheckItem(inText, inTestInstance, inMethodName);
      // The top is the header height when it is shown, plus 28 per existing row. If the header
      // were 20 pixels high and two rows existed, this row starts at 20 + 2 * 28 = 76. The width
      // is taken now; the anchor keeps it stretching afterwards.
      item.SetBounds(0, (ShowHeader ? lblHeader.Height : 0) + items.Count * item.Height, Width, item.Height);
      item.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      item.ButtonClicked += delegate { if (OnButtonClicked != null) OnButtonClicked(item); };
      items.Add(item);
      Controls.Add(item);
      return item;
    }

    public ucCheckItem AddItem()
    {
      return AddItem(string.Empty, null, null);
    }

    /// <summary>
    /// Runs the named items' tests in order; true when all of them passed.
    /// </summary>
    public bool RunTests(int[] indices)
    {
      bool allPassed = true;
      // The non-short-circuit &= runs every listed test even after one fails. An empty array
      // returns true, and an index past the list throws.
      foreach (int index in indices)
        allPassed &= ((ucCheckItem)items[index]).RunTest();
      return allPassed;
    }
  }
}
