namespace Cs2Telemetry.Tests;

public class TelemetryTests
{
    [Fact]
    public void FireLatchRecordsAFreshEligiblePressInItsContext()
    {
        var latch=new FirePressLatch();
        latch.Button(true,true,50);
        Assert.Equal(0,latch.PressedAt);
        latch.Button(false,true,60);
        latch.SetContext(7);
        latch.Button(true,true,100);
        latch.Button(true,true,200);
        latch.Button(false,true,250);
        latch.Button(true,false,300);
        Assert.Equal(100,latch.PressedAt);
        latch.SetContext(8);
        Assert.Equal(0,latch.PressedAt);
        var held=new FirePressLatch(initiallyHeld:true);
        held.SetContext(7);
        held.Button(true,true,400);
        Assert.Equal(0,held.PressedAt);
    }

    [Theory]
    [InlineData(20f,10f,18f,8f)]
    [InlineData(30f,10f,18f,0f)]
    [InlineData(9.7f,10f,18f,18f)]
    [InlineData(9.4f,10f,18f,null)]
    [InlineData(31.1f,10f,18f,null)]
    [InlineData(null,10f,18f,null)]
    [InlineData(20f,0f,18f,null)]
    [InlineData(20f,10f,181f,null)]
    [InlineData(float.NaN,10f,18f,null)]
    public void EffectTimeLeft(float? now,float? start,float? duration,float? left)
    {
        var remaining=EffectTimers.Remaining(now,start,duration);
        Assert.Equal(left is null,remaining is null);
        if(left is not null)Assert.Equal(left.Value,remaining!.Value,3);
    }

    [Theory]
    [InlineData(50,100,0.5f)]
    [InlineData(150,100,1f)]
    [InlineData(50,0,null)]
    [InlineData(50,null,null)]
    public void HealthFraction(int health,int? max,float? fraction)
        =>Assert.Equal(fraction,new PlayerSample(1,2,"a","s",health,2,default,default,default,default,0,0){MaxHealth=max}.HealthFraction);
}
