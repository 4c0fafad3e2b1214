/*
 * World and level pairs that XmlSerializer reads and writes under a LevelDataContainerRoot
 * element. Both classes keep public parameterless constructors because XmlSerializer requires
 * them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("LevelDataContainerRoot")]
public class LevelDataContainer
{
  public LevelDataContainer() { }

  public LevelDataContainer(List<LevelData> levelData)
  {
    LevelDataList = levelData;
  }

  public List<LevelData> LevelDataList { get; set; }
}

public class LevelData
{
  [XmlElement("World")]
  public int World;

  [XmlElement("Level")]
  public int Level;

  public LevelData() { }

  public LevelData(int world, int level)
  {
    World = world;
    Level = level;
  }
}
