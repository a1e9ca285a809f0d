/*
 * Component holding a single name string set in the editor.
 */
using UnityEngine;
using System;

public class InteractionNamer : MonoBehaviour
{
    public String Name;
}
