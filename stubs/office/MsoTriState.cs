// Stand-in for office.dll (Microsoft.Office.Core) of Microsoft Office: only the tri-state flag
// the PowerPoint interop calls take.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2
    }
}
