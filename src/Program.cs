/*
 * A low-level mouse hook turns presses of the second extra mouse button into zoom steps for a
 * screen magnifier over a target window, and timestamps left-button presses. ScopeButtonRouter
 * counts zoom presses modulo three per nonzero context id, and only when eligible. A repeated down
 * while held repeats the earlier answer, and a release is swallowed only if its press was.
 * Injected input is never counted or swallowed. TakePresses drains that count in the form
 * ScopeZoom.Update accepts, which replays it through ScopeCycle to pick 1x, 2.5x or 5x and points
 * a MagnifierHost and mask at the centred source area.
 */
namespace Cs2Telemetry;internal sealed class ScopeButtonRouter(bool initiallyHeld=false){bool held=initiallyHeld,owned;int pending;ulong pendingContext;
public bool Button(bool isDown,bool eligible,ulong context,bool injected=false){if(injected)return false;if(isDown){if(held)return owned;held=true;owned=eligible&&context!=0;if(owned){if(pendingContext!=context){pendingContext=context;pending=0;}pending=(pending+1)%3;}return owned;}bool wasOwned=owned;held=owned=false;return wasOwned;}
public int TakePresses(ulong context){int presses=context==pendingContext?pending:0;ClearPending();return presses;}
public void ClearPending(){pending=0;pendingContext=0;}}
/// <summary>
/// Owns a global low-level mouse hook; the zoom key constant is also read at startup to seed the
/// router's held state.
/// </summary>
internal sealed class ScopeMouseInput:IDisposable{internal const int ZoomVirtualKey=(int)Keys.XButton2;
    delegate nint HookProc(int code,nint message,nint data);
    readonly HookProc callback;readonly ScopeButtonRouter router;readonly FirePressLatch fire;
    /// <summary>
    /// target, context and sampledAt describe the last window state given to SetContext; hook input
    /// is eligible only while they are fresh.
    /// </summary>
    nint hook,target;ulong context;long sampledAt;bool enabled,fireEnabled;
    [System.Runtime.InteropServices.DllImport("user32.dll",SetLastError=true)]static extern nint SetWindowsHookEx(int id,HookProc proc,nint module,uint thread);
    [System.Runtime.InteropServices.DllImport("user32.dll")]static extern bool UnhookWindowsHookEx(nint hook);[System.Runtime.InteropServices.DllImport("user32.dll")]static extern nint CallNextHookEx(nint hook,int code,nint message,nint data);
    [System.Runtime.InteropServices.DllImport("kernel32.dll",CharSet=System.Runtime.InteropServices.CharSet.Unicode)]static extern nint GetModuleHandle(string? name);
    struct MouseData{public System.Drawing.Point Point;public uint Data,Flags,Time;public nuint Extra;}
    /// <summary>
    /// 0x20B and 0x20C are X-button down and up; a high word of 2 in the mouse data selects the
    /// second X button.
    /// </summary>
    internal static bool IsZoomButton(nint message,uint data)=>(message==0x20B||message==0x20C)&&(data>>16)==2;
    /// <summary>
    /// Seeding from GetAsyncKeyState's high bit means a button already down at start yields no
    /// press until it is released and pressed again. The delegate is kept in a field so it stays
    /// alive while the hook (id 14, low-level mouse) is installed.
    /// </summary>
    public ScopeMouseInput(){router=new((ScopeNative.GetAsyncKeyState(ZoomVirtualKey)&0x8000)!=0);fire=new((ScopeNative.GetAsyncKeyState((int)Keys.LButton)&0x8000)!=0);callback=OnMouse;hook=SetWindowsHookEx(14,callback,GetModuleHandle(null),0);if(hook==0)throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error(),"Mouse input tracking could not start.");}
    /// <summary>
    /// A change of window or identity, or loss of eligibility, discards uncounted presses so they
    /// cannot apply to a different context.
    /// </summary>
    public void SetContext(bool eligible,nint window,ulong identity,long sample){if(!eligible||target!=window||context!=identity)router.ClearPending();enabled=eligible;target=window;context=identity;sampledAt=sample;}
    public int TakePresses(ulong identity)=>router.TakePresses(identity);
    public long FirePressedAt=>fire.PressedAt;
    /// <summary>
    /// An ineligible fire context is stored as 0.
    /// </summary>
    public void SetFireContext(bool eligible,ulong identity){fireEnabled=eligible;fire.SetContext(eligible?identity:0);}
    /// <summary>
    /// Turns off both paths and drops pending presses; also runs when the hook callback throws.
    /// </summary>
    public void Disable(){enabled=fireEnabled=false;fire.SetContext(0);router.ClearPending();}
    nint OnMouse(int code,nint message,nint data){
        // Only left-button and X-button down and up messages are inspected; a negative code passes
        // straight through.
        if(code>=0&&(message==0x201||message==0x202||message==0x20B||message==0x20C)){try{
            var input=System.Runtime.InteropServices.Marshal.PtrToStructure<MouseData>(data);
            // Input counts only when a sample was taken within the last 100 ms and the target is
            // the foreground, non-minimised window; a sample 150 ms old makes every press
            // ineligible.
            bool valid=target!=0&&sampledAt!=0&&System.Diagnostics.Stopwatch.GetElapsedTime(sampledAt).TotalMilliseconds<=100&&Native.GetForegroundWindow()==target&&!Native.IsIconic(target);
            // Left-button messages are only recorded, never swallowed; a zoom message the router
            // owns returns 1, so it goes no further down the hook chain.
            if(message==0x201||message==0x202)fire.Button(message==0x201,valid&&fireEnabled,System.Diagnostics.Stopwatch.GetTimestamp());
            else if(IsZoomButton(message,input.Data)&&router.Button(message==0x20B,valid&&enabled,context,(input.Flags&1)!=0))return 1;
        }catch{Disable();}}
        // Every message not swallowed, including one that caused an exception, continues down the
        // hook chain.
        return CallNextHookEx(hook,code,message,data);
    }
    /// <summary>
    /// KeepAlive keeps the callback delegate reachable until the hook has been removed.
    /// </summary>
    public void Dispose(){Disable();if(hook!=0){UnhookWindowsHookEx(hook);hook=0;}GC.KeepAlive(callback);}
}
internal sealed class ScopeCycle{
    /// <summary>
    /// armed stays false until the button is seen released, so a button held when cycling begins
    /// does not step the level.
    /// </summary>
    bool down,armed;
    /// <summary>
    /// A frame is usable only if present, alive, drawable and at most 100 ms old.
    /// </summary>
    public static bool CanUseFrame(Frame? frame)=>frame is not null&&frame.LocalAlive&&frame.Drawable&&frame.AgeMs<=100;
    public int Level{get;private set;}
    public float Factor=>Level switch{1=>2.5f,2=>5,_=>1};
    /// <summary>
    /// Escape or ineligibility resets to level 0; otherwise each released-to-pressed edge advances
    /// 0, 1, 2 and back to 0.
    /// </summary>
    public void Update(bool eligible,bool pressed,bool escape){if(!eligible||escape){Reset();return;}if(!armed){if(!pressed)armed=true;down=pressed;return;}if(pressed&&!down)Level=(Level+1)%3;down=pressed;}
    public void Reset(){Level=0;down=armed=false;}
    /// <summary>
    /// Returns the centred area that, scaled by factor, fills bounds; 1920x1080 at (0,0) with 2.5
    /// gives 768x432 at (576,324), and with 5 gives 384x216 at (768,432).
    /// </summary>
    internal static System.Drawing.Rectangle Source(System.Drawing.Rectangle bounds,float factor){
        if(bounds.Width<1||bounds.Height<1||!float.IsFinite(factor)||factor<1)throw new ArgumentOutOfRangeException(nameof(factor));
        // Ceiling and the minimum of 1 keep the source from being empty or too small to cover
        // bounds.
        int width=Math.Max(1,(int)Math.Ceiling(bounds.Width/factor));
        int height=Math.Max(1,(int)Math.Ceiling(bounds.Height/factor));
        return new System.Drawing.Rectangle(bounds.X+(bounds.Width-width)/2,bounds.Y+(bounds.Height-height)/2,width,height);
    }
}
/// <summary>
/// Creates the magnifier and mask on first activation and afterwards only hides them when zoom
/// turns off.
/// </summary>
internal sealed class ScopeZoom:IDisposable{
    readonly ScopeCycle cycle=new();
    MagnifierHost? host;
    public bool Active=>cycle.Level!=0;
    public float Factor=>cycle.Factor;
    /// <summary>
    /// Both go to the top of the topmost band; the mask is placed last, so it ends above the
    /// markers. The flags keep position, size and activation unchanged.
    /// </summary>
    public void RaiseMarkers(nint markers){if(!Active||mask is null)return;ScopeNative.SetWindowPos(markers,-1,0,0,0,0,0x0010|0x0001|0x0002);ScopeNative.SetWindowPos(mask.Handle,-1,0,0,0,0,0x0010|0x0001|0x0002);}
    ScopeMask? mask;
    /// <summary>
    /// routedPresses of -1 polls zoomDown directly; a non-negative value replays counted hook
    /// presses instead.
    /// </summary>
    public void Update(bool eligible,System.Drawing.Rectangle bounds,bool zoomDown,bool escapeDown,int routedPresses=-1){
        // In routed mode a released update first arms the cycle, then each press is replayed as a
        // press and a release, so three presses return to level 0.
        if(routedPresses<0)cycle.Update(eligible,zoomDown,escapeDown);
        else{cycle.Update(eligible,false,escapeDown);if(eligible&&!escapeDown)for(int i=0;i<routedPresses;i++){cycle.Update(true,true,false);cycle.Update(true,false,false);}}
        if(!Active){Hide();return;}
        // The mask handle is passed so the magnifier leaves it out of its own image.
        host??=new MagnifierHost();mask??=new ScopeMask();host.UpdateView(bounds,cycle.Factor,mask.Handle);
        mask.SetView(bounds);
        if(!mask.Visible)mask.Show();
        // Topmost is reasserted on each update so the mask stays above the magnified view.
        ScopeNative.SetWindowPos(mask.Handle,-1,0,0,0,0,0x0010|0x0001|0x0002);
    }
    public void Reset(){cycle.Reset();Hide();}
    void Hide(){mask?.Hide();host?.Hide();}
    public void Dispose(){mask?.Dispose();host?.Dispose();cycle.Reset();}
}
internal class ScopeSurface:Form
{
    public ScopeSurface(){FormBorderStyle=FormBorderStyle.None;ShowInTaskbar=false;TopMost=true;StartPosition=FormStartPosition.Manual;}
    protected override bool ShowWithoutActivation=>true;
    protected override CreateParams CreateParams{
        // The extended styles make the window non-activating, layered, a tool window and
        // transparent to mouse input.
        get{var p=base.CreateParams;p.ExStyle|=0x08000000|0x00080000|0x00000080|0x00000020;return p;}
    }
}
internal sealed class MagnifierHost:ScopeSurface
{
    nint magnifier;
    bool initialized;
    public MagnifierHost(){
        // MagInitialize must succeed before the Magnifier class can be created; initialized
        // records that MagUninitialize is owed.
        if(!ScopeNative.MagInitialize())throw new System.ComponentModel.Win32Exception("Windows magnification could not start.");
        initialized=true;
        // On any failure Dispose releases the control and the magnification runtime before the
        // exception is rethrown.
        try{
            // Reading Handle forces the window to exist so it can parent the magnifier control.
            _=Handle;
            // A layered window shows nothing until given attributes; alpha 255 with flag 2 makes
            // it fully opaque.
            if(!ScopeNative.SetLayeredWindowAttributes(Handle,0,255,2))throw new System.ComponentModel.Win32Exception();
            // Child and visible styles with a 1x1 placeholder size; UpdateView sizes it to the
            // target.
            magnifier=ScopeNative.CreateWindowEx(0,"Magnifier","",0x10000000|0x40000000,0,0,1,1,Handle,0,0,0);
            if(magnifier==0)throw new System.ComponentModel.Win32Exception("Windows magnifier control is unavailable.");
        }catch{Dispose();throw;}
    }
    public void UpdateView(Rectangle target,float factor,nint mask,bool display=true){
        Bounds=target;
        // Flags 0x0014 resize the control to fill the host without changing z-order or activation.
        if(!ScopeNative.SetWindowPos(magnifier,0,0,0,target.Width,target.Height,0x0014))throw new System.ComponentModel.Win32Exception();
        var transform=new ScopeNative.Transform{M11=factor,M22=factor,M33=1};
        // Every form of the process with a handle, plus this host and the mask, is excluded so the
        // magnifier does not capture its own overlays.
        var filtered=System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f=>f.IsHandleCreated).Select(f=>f.Handle).Append(Handle).Append(mask).Distinct().ToArray();
        var source=ScopeCycle.Source(target,factor);
        var area=new Native.Rect{Left=source.Left,Top=source.Top,Right=source.Right,Bottom=source.Bottom};
        // Filter mode 0 excludes the listed windows; any failing call aborts the update.
        if(!ScopeNative.MagSetWindowFilterList(magnifier,0,filtered.Length,filtered)||!ScopeNative.MagSetWindowTransform(magnifier,ref transform)||!ScopeNative.MagSetWindowSource(magnifier,area))throw new System.ComponentModel.Win32Exception("Scope rendering failed.");
        if(display){if(!Visible)Show();ScopeNative.SetWindowPos(Handle,-1,0,0,0,0,0x0001|0x0002|0x0010);}
        // Forces a repaint with the new source and transform.
        ScopeNative.InvalidateRect(magnifier,0,false);
    }
    /// <summary>
    /// The control is destroyed before the host window, and magnification is uninitialized after
    /// both and only once.
    /// </summary>
    protected override void Dispose(bool disposing){if(magnifier!=0){ScopeNative.DestroyWindow(magnifier);magnifier=0;}base.Dispose(disposing);if(initialized){initialized=false;ScopeNative.MagUninitialize();}}
}
internal static class Program
{
    [STAThread]
    static void Main(){Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);Application.Run(new MainWindow());}
}
