/*
 * Loads an asset bundle embedded in the assembly once, keeps its GameObjects and Recipes in static
 * arrays, and adds them to the game's object database and network scene as those objects wake.
 * Both Awake patches call LoadAssets first, so whichever runs first does the loading and the guard
 * flag turns the later call into a no-op. ObjectDB receives every prefab that has an ItemDrop plus
 * all recipes, and ZNetScene receives every prefab that has a ZNetView. The scene postfix also
 * looks up the sound prefab that is played when a lock is placed, and loading initialises the lock
 * GUI.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;
using System.Linq;

namespace LockItUp
{
    public class Assets {
    	public static string s_resourceName = "lockitup";
	public static string s_placeLockSFXName = "sfx_build_hammer_metal";
	public static GameObject[] s_prefabs = null;
	public static Recipe[] s_recipes = null;
        private static bool assetsLoaded = false;
	public static GameObject s_placeLockSFXPrefab;
        private static AssetBundle GetAssetBundleFromResources(string filename) {
	   Assembly executingAssembly = Assembly.GetExecutingAssembly();
	   // Single throws unless exactly one embedded resource name ends with the given filename, so
	   // the bundle must be embedded once and under a name no other resource shares as a suffix.
	   string resourceName = executingAssembly.GetManifestResourceNames()
                 .Single(str => str.EndsWith(filename));

            return AssetBundle.LoadFromStream(executingAssembly.GetManifestResourceStream(resourceName));
        }
	public static void LoadAssets() {
	   // The flag is set only at the end of a successful load, so after a failed load the next
	   // call tries again.
	   if(assetsLoaded) return;

	   AssetBundle assetBundle = GetAssetBundleFromResources(s_resourceName);
	   if(assetBundle == null) {
	   	Debug.Log("Failed to load AssetBundle " + s_resourceName);
		return;
	   }

           s_prefabs = assetBundle.LoadAllAssets<GameObject>();
	   s_recipes = assetBundle.LoadAllAssets<Recipe>();
	   Debug.Log(string.Format("Loaded {0} prefabs and {1} recipes from assetBundle {2}",
		   		   s_prefabs.Count(),
				   s_recipes.Count(),
				   s_resourceName));
	
	   // Unload(false) frees the bundle but keeps the assets already loaded from it, which the
	   // static arrays still reference.
	   assetBundle.Unload(false);
	   GUI.LockGUI.Init();
	   assetsLoaded = true;
         }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    public class ObjectDB_Awake_Patch {
       public static void Postfix(ObjectDB __instance) 
       {
	    Assets.LoadAssets();
            foreach(var prefab in Assets.s_prefabs) {
	       // Only prefabs carrying an ItemDrop count as items; they are indexed by the stable hash
	       // of their name.
	       if(prefab.GetComponent<ItemDrop>() != null) {
	       	  __instance.m_items.Add(prefab);
		  __instance.m_itemByHash.Add(prefab.name.GetStableHashCode(), prefab);
	       }
	    };

	    foreach(var recipe in Assets.s_recipes) {
		    __instance.m_recipes.Add(recipe);
	    }

        // Runs after the bundle's items are registered, so a configured lock material that comes
        // from this bundle can be resolved.
        LockConfig.UpdateInfo(__instance);
        }                 
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public class ZNetScene_Awake_Patch {
       public static bool Prefix(ZNetScene __instance) 
       {
	    Assets.LoadAssets();
            foreach(var prefab in Assets.s_prefabs) {
	       if(prefab.GetComponent<ZNetView>() != null) {
		       __instance.m_prefabs.Add(prefab);
	       }
	    }

	    // Returning true lets the original Awake run after the bundle's networked prefabs have
	    // been appended to its list.
	    return true;
       }
       public static void Postfix(ZNetScene __instance) {
            // Runs after the original Awake, so the scene can resolve the sound prefab by name.
            Assets.s_placeLockSFXPrefab = __instance.GetPrefab(Assets.s_placeLockSFXName);
       }
     }
    }
}
