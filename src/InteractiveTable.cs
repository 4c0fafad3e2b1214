/*
 * Singleton table that, at startup, collects the scene objects tagged TableItem that carry an
 * InteractiveTableItem, and on request switches its own renderer between a day material and a
 * night material.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using UnityEngine;

public class InteractiveTable : Singleton<InteractiveTable>
{
  private const string _tableItemTag = "TableItem";

  public Material MaterialDay;
  public Material MaterialNight;


  private List<InteractiveTableItem> interactiveTableItemList = new List<InteractiveTableItem>();
	// Use this for initialization
	void Start ()
	{
    //find items to interact 
	  GameObject[] tableItemsGO = GameObject.FindGameObjectsWithTag(_tableItemTag);
	  // Tagged objects without the component are skipped.
	  foreach(GameObject tableItem in tableItemsGO)
	  {
	    InteractiveTableItem object3D = tableItem.GetComponent<InteractiveTableItem>();
	    if(object3D != null)
	    {
	       interactiveTableItemList.Add(object3D);
	    }
	  }

	  Debug.Log("Found interactiveTableItems: " + interactiveTableItemList.Count);
	}

  public void ChangeMaterial(LevelMode levelMode)
  {
    switch(levelMode)
    {
      case LevelMode.Night:
      {
        // Assigning sharedMaterial sets the renderer's material without creating a per-renderer
        // copy.
        GetComponent<Renderer>().sharedMaterial = MaterialNight;
        break;
      }
      case LevelMode.Day:
      {
        GetComponent<Renderer>().sharedMaterial = MaterialDay;
        break;
      }
      default:
      {
        // Any other mode leaves the current material in place.
        Debug.LogWarning("InteractiveTable ChangeMaterial error: unknown mode: " + levelMode);
        break;
      }
    }
  }

}
