namespace Cs2Telemetry;

/// <summary>
/// The settings window: the render options beside the player preview, the Google account, and the
/// scope loop that runs while the window is open.
/// </summary>
internal sealed class MainWindow : Form
{
    private RenderSettings settings=new();
    private readonly PlayerPreview preview=new(){Dock=DockStyle.Fill};
    private readonly Label account=new(){AutoSize=true,Location=new(24,24),Text="Signed out"};
    private readonly System.Windows.Forms.Timer scopeLoop=new(){Interval=16};
    private readonly ScopeZoom zoom=new();
    private ScopeMouseInput? input;
    public MainWindow()
    {
        Text="CS2 Telemetry";ClientSize=new(820,480);BackColor=Color.FromArgb(17,17,18);ForeColor=Color.WhiteSmoke;
        var tabs=new EmberTabs{Dock=DockStyle.Fill};Controls.Add(tabs);
        tabs.AddPage("Visuals",VisualsPage());tabs.AddPage("Account",AccountPage());
        scopeLoop.Tick+=(_,_)=>ScopeTick();
    }
    private Panel VisualsPage()
    {
        var list=new EmberScrollPanel(280){Dock=DockStyle.Left};
        // Every on/off option, positional or not, gets a box that starts at its default. A change
        // sets it on a with copy.
        foreach(var option in typeof(RenderSettings).GetProperties().Where(p=>p.PropertyType==typeof(bool)))
        {
            var box=new CheckBox{Text=option.Name,Checked=(bool)option.GetValue(settings)!,AutoSize=true,Margin=new(8,6,3,6)};
            box.CheckedChanged+=(_,_)=>{var next=settings with{};option.SetValue(next,box.Checked);Apply(next);};
            list.Content.Controls.Add(box);
        }
        var scale=new NumericUpDown{Maximum=1,DecimalPlaces=2,Increment=0.05m,Width=80,BackColor=Color.FromArgb(33,34,36),ForeColor=Ember.Amber};
        scale.ValueChanged+=(_,_)=>Apply(settings with{Marker=settings.Marker with{Scale=(float)scale.Value}});
        list.Content.Controls.AddRange([new Label{Text="Marker scale",AutoSize=true,ForeColor=Ember.Muted},scale]);
        var page=new Panel();page.Controls.AddRange([preview,list]);
        return page;
    }
    private void Apply(RenderSettings next)
    {settings=next;preview.Names=next.Names;preview.Health=next.Health;preview.Appearance=next.Marker;preview.Invalidate();}
    private Panel AccountPage()
    {
        var signIn=new Button{Text="Sign in",Location=new(24,64),AutoSize=true,FlatStyle=FlatStyle.Flat,BackColor=Ember.Amber,ForeColor=Color.Black};
        var signOut=new Button{Text="Sign out",Location=new(140,64),AutoSize=true,FlatStyle=FlatStyle.Flat};
        signIn.Click+=async(_,_)=>{signIn.Enabled=false;await ShowAccount(async()=>await GoogleSignIn.SignIn(CancellationToken.None));signIn.Enabled=true;};
        signOut.Click+=async(_,_)=>await ShowAccount(()=>{SavedGoogleLogin.Forget();return Task.FromResult<GoogleSession?>(null);});
        var page=new Panel();page.Controls.AddRange([account,signIn,signOut]);
        return page;
    }
    /// <summary>
    /// Any error, such as no network or a refused saved login, is shown on the page.
    /// </summary>
    private async Task ShowAccount(Func<Task<GoogleSession?>> step)
    {
        try{account.Text=await step() is {} session?$"Signed in as {session.Email}":"Signed out";}
        catch(Exception error){account.Text=error.GetBaseException().Message;}
    }
    protected override async void OnLoad(EventArgs e)
    {base.OnLoad(e);scopeLoop.Start();await ShowAccount(()=>SavedGoogleLogin.Restore(CancellationToken.None));}
    /// <summary>
    /// With no game frame the input is disabled and the zoom reset. The mouse hook is created only
    /// once the game is there, because it is a Windows call.
    /// </summary>
    private void ScopeTick()
    {
        var frame=GameFeed.Read();
        if(frame is null){input?.Disable();zoom.Reset();return;}
        input??=new ScopeMouseInput();
        bool eligible=ScopeCycle.CanUseFrame(frame)&&ScopeWeapons.UsesCustomScope(frame.Weapon);
        input.SetContext(eligible,frame.Window,frame.Identity,frame.SampledAt);
        zoom.Update(eligible,Native.ClientBounds(frame.Window),false,(ScopeNative.GetAsyncKeyState((int)Keys.Escape)&0x8000)!=0,input.TakePresses(frame.Identity));
    }
    protected override void OnFormClosed(FormClosedEventArgs e)
    {scopeLoop.Dispose();input?.Dispose();zoom.Dispose();base.OnFormClosed(e);}
}
