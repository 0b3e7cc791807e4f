/*
 * Checks which pieces each product filter lets onto a stack: Any takes everything, even a rejected
 * burnt piece, good goods refuse rejects, and the croissant, flour and dough filters keep to their
 * kinds.
 */
using Brasatro.Core;
using Xunit;

namespace Brasatro.Tests.Core;

public class ProductStackTests
{
    [Fact]
    public void Each_filter_takes_only_its_own_kind_and_no_rejects()
    {
        Assert.True(ProductStack.Accepts(ProductFilter.Any, DoughState.Burnt, true));
        Assert.True(ProductStack.Accepts(ProductFilter.GoodGoods, DoughState.Baked, false));
        Assert.False(ProductStack.Accepts(ProductFilter.GoodGoods, DoughState.Baked, true));
        Assert.True(ProductStack.Accepts(ProductFilter.CroissantsOnly, DoughState.Croissant, false));
        Assert.False(ProductStack.Accepts(ProductFilter.CroissantsOnly, DoughState.Baked, false));
        Assert.True(ProductStack.Accepts(ProductFilter.FlourOnly, DoughState.SiftedFlour, false));
        Assert.False(ProductStack.Accepts(ProductFilter.FlourOnly, DoughState.Baked, false));
        Assert.True(ProductStack.Accepts(ProductFilter.DoughOnly, DoughState.Kneaded, false));
        Assert.False(ProductStack.Accepts(ProductFilter.DoughOnly, DoughState.Flour, false));
        // Flour offered to a flour-only stack gets the tray's put text, passed through the
        // localisation lookup.
        Assert.Equal(Loc.T(TrayRules.Texts.Put), ProductStack.Hint(TrayRules.Texts, ProductFilter.FlourOnly, DoughState.Flour, false, false, false, 0, 6));
    }
}
