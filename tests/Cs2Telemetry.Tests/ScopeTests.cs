using System.Diagnostics;

namespace Cs2Telemetry.Tests;

public class ScopeTests
{
    [Fact]
    public void RouterSwallowsAClaimedPressWithItsRelease()
    {
        var router=new ScopeButtonRouter();
        Assert.True(router.Button(true,true,5));
        Assert.True(router.Button(false,false,5));
        Assert.False(router.Button(true,true,5,injected:true));
        Assert.False(router.Button(true,true,0));
    }

    [Fact]
    public void RouterKeepsTheFirstDecisionWhileHeld()
    {
        var router=new ScopeButtonRouter(initiallyHeld:true);
        Assert.False(router.Button(true,true,5));
        router.Button(false,true,5);
        Assert.False(router.Button(true,false,5));
        Assert.False(router.Button(true,true,5));
        Assert.Equal(0,router.TakePresses(5));
    }

    [Fact]
    public void RouterCountsPressesModThreePerContext()
    {
        var router=new ScopeButtonRouter();
        for(int i=0;i<4;i++){router.Button(true,true,5);router.Button(false,true,5);}
        Assert.Equal(1,router.TakePresses(5));
        Assert.Equal(0,router.TakePresses(5));
        router.Button(true,true,5);router.Button(false,true,5);
        router.Button(true,true,6);router.Button(false,true,6);
        Assert.Equal(0,router.TakePresses(5));
        router.Button(true,true,6);router.Button(false,true,6);
        Assert.Equal(1,router.TakePresses(6));
    }

    [Theory]
    [InlineData(0x20B,2,true)]
    [InlineData(0x20C,2,true)]
    [InlineData(0x20B,1,false)]
    [InlineData(0x201,2,false)]
    public void ZoomButtonIsTheSecondExtraButton(int message,uint button,bool zoom)
        =>Assert.Equal(zoom,ScopeMouseInput.IsZoomButton(message,button<<16));

    [Fact]
    public void CycleArmsOnlyAfterARelease()
    {
        var cycle=new ScopeCycle();
        cycle.Update(true,true,false);
        cycle.Update(true,true,false);
        Assert.Equal(0,cycle.Level);
        var factors=new List<float>();
        cycle.Update(true,false,false);
        for(int i=0;i<3;i++){cycle.Update(true,true,false);cycle.Update(true,false,false);factors.Add(cycle.Factor);}
        Assert.Equal([2.5f,5f,1f],factors);
    }

    [Fact]
    public void CycleResetsOnEscapeOrLostEligibility()
    {
        var cycle=new ScopeCycle();
        cycle.Update(true,false,false);cycle.Update(true,true,false);
        cycle.Update(true,false,true);
        Assert.Equal(0,cycle.Level);
        cycle.Update(true,false,false);cycle.Update(true,true,false);
        cycle.Update(false,true,false);
        Assert.Equal(0,cycle.Level);
        cycle.Update(true,true,false);
        Assert.Equal(0,cycle.Level);
    }

    [Fact]
    public void SourceIsTheCentredShareOfTheBounds()
    {
        Assert.Equal(new Rectangle(576,324,768,432),ScopeCycle.Source(new(0,0,1920,1080),2.5f));
        Assert.Throws<ArgumentOutOfRangeException>(()=>ScopeCycle.Source(new(0,0,1920,1080),0.5f));
        Assert.Throws<ArgumentOutOfRangeException>(()=>ScopeCycle.Source(new(0,0,1920,1080),float.NaN));
        Assert.Throws<ArgumentOutOfRangeException>(()=>ScopeCycle.Source(new(0,0,0,1080),2.5f));
    }

    [Fact]
    public void MaskIsClearInsideButTheCrosshairAndOpaqueAtTheEdge()
    {
        using var mask=ScopeMask.CreateMask(new(101,101));
        Assert.Equal(0,mask.GetPixel(40,45).A);
        Assert.Equal(255,mask.GetPixel(50,30).A);
        Assert.Equal(255,mask.GetPixel(30,50).A);
        Assert.Equal(255,mask.GetPixel(0,0).A);
        Assert.Throws<ArgumentOutOfRangeException>(()=>ScopeMask.CreateMask(new(0,10)));
        Assert.Throws<ArgumentOutOfRangeException>(()=>ScopeMask.CreateMask(new(10,8193)));
    }

    [Theory]
    [InlineData("weapon_ak47",true)]
    [InlineData("weapon_awp",false)]
    [InlineData("WEAPON_AK47",false)]
    [InlineData(null,false)]
    public void OnlyListedWeaponsUseTheCustomScope(string? weapon,bool custom)
        =>Assert.Equal(custom,ScopeWeapons.UsesCustomScope(weapon));

    [Fact]
    public void OnlyAFreshLiveDrawableFrameIsUsable()
    {
        long now=Stopwatch.GetTimestamp();
        Assert.True(ScopeCycle.CanUseFrame(new(1,7,"weapon_ak47",true,true,now)));
        Assert.False(ScopeCycle.CanUseFrame(null));
        Assert.False(ScopeCycle.CanUseFrame(new(1,7,"weapon_ak47",false,true,now)));
        Assert.False(ScopeCycle.CanUseFrame(new(1,7,"weapon_ak47",true,false,now)));
        Assert.False(ScopeCycle.CanUseFrame(new(1,7,"weapon_ak47",true,true,now-Stopwatch.Frequency/5)));
    }
}
