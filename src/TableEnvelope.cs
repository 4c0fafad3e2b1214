/*
 * A table item whose sound hook plays nothing.
 */
using UnityEngine;

public class TableEnvelope : InteractiveTableItem {

    protected override void PlaySound(bool stageChange)
    {
    }
}
