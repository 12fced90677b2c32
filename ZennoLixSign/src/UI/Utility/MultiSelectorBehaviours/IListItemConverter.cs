/*
 * Maps items between a master list and a target list, both ways.
 */
namespace ZennoLix.Sign.UI.Utility.MultiSelectorBehaviours
{
    public interface IListItemConverter
    {
        object Convert(object masterListItem);
        object ConvertBack(object targetListItem);
    }
}
