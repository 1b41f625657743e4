namespace LorreTro.Manager.Interfaces
{
}
