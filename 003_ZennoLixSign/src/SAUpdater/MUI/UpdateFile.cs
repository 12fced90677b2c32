namespace SAUpdater.MUI
{
}
