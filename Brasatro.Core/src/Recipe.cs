/*
 * Sifting turns only Flour into SiftedFlour; every other state comes back unchanged with false.
 */
namespace Brasatro.Core;

public static class Recipe
{
    public static bool TrySift(DoughState s, out DoughState next)
    {
        next = s == DoughState.Flour ? DoughState.SiftedFlour : s;
        return s == DoughState.Flour;
    }
}
