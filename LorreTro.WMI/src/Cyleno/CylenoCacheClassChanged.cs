/*
 * Handler signature for notices that a cached Cyleno class changed.
 */
namespace LorreTro.WMI.Cyleno
{
	public delegate void CylenoCacheClassChanged(object sender, CylenoWmiCacheEventArgs e);
}
