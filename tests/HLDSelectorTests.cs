/*
 * Checks that SwitchHLD(2) leaves only the 86-inch model active, and that repeating the same
 * switch records no second change event.
 */
using System.Linq;
using Xunit;

public class HLDSelectorTests : SceneTest
{
    [Fact]
    public void SwitchActivatesExactlyOneModelAndRecordsOnlyChanges()
    {
        AnswerConsent("Accept");

        scene.hldSelector.SwitchHLD(2);
        scene.hldSelector.SwitchHLD(2);

        Assert.Equal(HLDSelector.HLD.hld86inch, scene.hldSelector.GetCurrentHLD());
        Assert.Equal(new[] { HLDSelector.HLD.hld86inch },
            scene.hldSelector.hlds.Where(kvp => kvp.Value.activeSelf).Select(kvp => kvp.Key));
        var change = Assert.Single(NewEvents("hldModelChanged"));
        Assert.Equal(("hld16inch", "hld86inch"), (change["fromModel"], change["toModel"]));
    }
}
