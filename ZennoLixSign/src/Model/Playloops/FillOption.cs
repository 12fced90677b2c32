/*
 * How media fills its region: fit inside, stretch, or crop.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    public enum FillOption
    {
        Fit,
        Strech,
        Crop
    }
}
