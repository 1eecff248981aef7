using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cs2Telemetry.Tests;

public class WindowTests
{
    static IEnumerable<Control> All(Control root)=>root.Controls.Cast<Control>().SelectMany(c=>All(c).Prepend(c));
    static void Raise(Control control,string handler,EventArgs args)
        =>control.GetType().GetMethod(handler,BindingFlags.Instance|BindingFlags.NonPublic)!.Invoke(control,[args]);

    [Fact]
    public void MainWindowListsEveryOptionAndFeedsThePreview()
    {
        using var window=new MainWindow();
        Assert.Single(window.Controls.OfType<EmberTabs>());
        var boxes=All(window).OfType<CheckBox>().ToDictionary(b=>b.Text);
        Assert.Equal(16,boxes.Count);
        Assert.True(boxes["AimLaser"].Checked);
        Assert.False(boxes["ShowTeammates"].Checked);
        var preview=All(window).OfType<PlayerPreview>().Single();
        boxes["Names"].Checked=false;
        All(window).OfType<NumericUpDown>().Single().Value=0.5m;
        Assert.False(preview.Names);
        Assert.True(preview.Health);
        Assert.Equal(0.5f,preview.Appearance.Scale);
    }

    [Fact]
    public void TabsShowOnePageAtATime()
    {
        using var form=new Form{ClientSize=new(400,300)};
        var tabs=new EmberTabs{Dock=DockStyle.Fill};form.Controls.Add(tabs);
        Panel first=new(),second=new();tabs.AddPage("A",first);tabs.AddPage("B",second);
        var raised=new List<int>();tabs.SelectedChanged+=raised.Add;
        form.Show();
        tabs.SelectPage(1);
        Assert.False(first.Visible);Assert.True(second.Visible);
        tabs.SelectPage(2);
        Raise(tabs,"OnMouseDown",new MouseEventArgs(MouseButtons.Left,1,50,60,0));
        Assert.True(second.Visible);
        Raise(tabs,"OnMouseDown",new MouseEventArgs(MouseButtons.Left,1,50,20,0));
        Assert.True(first.Visible);Assert.False(second.Visible);
        Assert.Equal([1,0],raised);
    }

    [Fact]
    public void ScrollPanelMovesByNotchAndPageWithinItsRange()
    {
        var panel=new EmberScrollPanel(200){Height=100};
        for(int i=0;i<10;i++)panel.Content.Controls.Add(new Label{Height=44});
        int maximum=panel.Content.Height-100;
        Assert.True(maximum>200);
        Raise(panel,"OnMouseWheel",new MouseEventArgs(MouseButtons.None,0,10,10,-120));
        Assert.Equal(-65,panel.Content.Top);
        Raise(panel,"OnMouseWheel",new MouseEventArgs(MouseButtons.None,0,10,10,240));
        Assert.Equal(0,panel.Content.Top);
        Raise(panel,"OnMouseDown",new MouseEventArgs(MouseButtons.Left,1,195,90,0));
        Assert.Equal(-100,panel.Content.Top);
        Raise(panel,"OnMouseMove",new MouseEventArgs(MouseButtons.Left,1,195,1000,0));
        Assert.Equal(-maximum,panel.Content.Top);
    }

    [Fact]
    public void ScaleBoxGrowsAboutTheCentre()
    {
        Assert.Equal(new RectangleF(-15,-30,150,300),MarkerDrawing.ScaleBox(new(10,20,100,200),0.5f));
        Assert.Equal(new RectangleF(10,20,100,200),MarkerDrawing.ScaleBox(new(10,20,100,200),0));
    }
}
