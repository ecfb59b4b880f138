/*
 * Checks that ranking a over b and b over c puts a above c, and that this holds after b is
 * removed.
 */
using Stalker_Mod_Manager;
using Xunit;

public class PriorityTests {
    [Fact]
    public void APriorityCarriesOverToTheModsBelowAndOutlivesARemovedMod() {
        var comparer = new ModPriorityComparer();
        comparer.Update(new[] { "a", "b", "c" });
        comparer.MakeGreaterThan("b", "c");
        comparer.MakeGreaterThan("a", "b");
        Assert.Equal(1, comparer.Compare("a", "c"));

        // Removing b must keep a ranked above c.
        comparer.Update(new[] { "a", "c" });
        Assert.Equal(-1, comparer.Compare("c", "a"));
    }
}
