/*
 * Tests two user controls of the call-out tool. One is the check-item container, which runs steps
 * given as an object plus a method name and shows each outcome. The other is the progress control,
 * whose step indexes only rise.
 */
using System;
using System.Collections.Generic;
using ALVORIA.TI.TAPI2CallOut;
using ALVORIA.TI.TAPI2CallOut.UserControls;
using Xunit;

public class CallOutControlsTests
{
	/// <summary>
	/// One step for each outcome: true, false and a thrown exception. The test expects a thrown
	/// exception to show as "failed", like a false.
	/// </summary>
	public class Steps
	{
		public bool Pass() { return true; }
		public bool Fail() { return false; }
		public bool Throw() { throw new InvalidOperationException(); }
	}

	[Fact]
	public void RunTestsRunsTheNamedStepsAndShowsTheirResults()
	{
		ucCheckItemContainer container = new ucCheckItemContainer();
		Steps steps = new Steps();
		container.AddItem("one", steps, "Pass");
		container.AddItem("two", steps, "Fail");
		container.AddItem("three", steps, "Throw");
		// RunTests runs the listed indexes and is true only if every one passes. {0} gives true,
		// while {0, 1} gives false because "two" fails.
		Assert.True(container.RunTests(new[] { 0 }));
		// The result text is read from the item's second child control, and its third child is the
		// button clicked below.
		Assert.Equal("passed", ((ucCheckItem)container.Items[0]).Controls[1].Text);
		Assert.False(container.RunTests(new[] { 0, 1 }));
		Assert.Equal("failed", ((ucCheckItem)container.Items[1]).Controls[1].Text);
		Assert.False(container.RunTests(new[] { 2 }));
		Assert.Equal("failed", ((ucCheckItem)container.Items[2]).Controls[1].Text);
		List<ucCheckItem> clicked = new List<ucCheckItem>();
		container.OnButtonClicked += item => clicked.Add(item);
		((ucCheckItem)container.Items[1]).IsButtonVisible = true;
		((System.Windows.Forms.Button)((ucCheckItem)container.Items[1]).Controls[2]).PerformClick();
		Assert.Equal(new[] { (ucCheckItem)container.Items[1] }, clicked);
	}

	[Fact]
	public void ProgressStepsKeepRisingIndexes()
	{
		ucProgressControl progress = new ucProgressControl();
		List<string> activated = new List<string>();
		progress.OnStepActivated += step => activated.Add(step.Index + " " + step.Text);
		// Without an index, the first item gets 0. An explicit 5 is taken as given, a repeated 5
		// or a lower 3 is refused with null, and the next hidden item gets 6, one above the
		// highest.
		Assert.Equal(0, progress.AddItem("first").Index);
		Assert.Equal(5, progress.AddItem("fifth", 5).Index);
		Assert.Null(progress.AddItem("again", 5));
		Assert.Null(progress.AddHiddenItem("lower", 3));
		ucProgressItem hidden = progress.AddHiddenItem("hidden");
		Assert.Equal(6, hidden.Index);
		Assert.False(hidden.Visible);
		progress.EnsureItemVisible(6);
		progress.EnsureItemVisible(hidden);
		// Visible items are activated when added, and the hidden item only once, although
		// EnsureItemVisible is called twice.
		Assert.Equal(new[] { "0 first", "5 fifth", "6 hidden" }, activated);
		progress.RemoveItem(5);
		Assert.Equal(2, progress.ProgressItem.Count);
		// With 5 removed and 6 still present, the next index is 7.
		Assert.Equal(7, progress.AddItem("seventh").Index);
	}
}
