/*
 * Reports which assets are on disk and whether a named asset is cached.
 */
using System.Collections.Generic;

public interface ISwrveAssetController 
{
	HashSet<string> GetAssetsOnDisk();

	bool IsAssetInCache(string asset);
}
