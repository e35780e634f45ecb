/*
 * Inspector pairing of an icon value with the object ShowModal enables for it.
 */
using System;
using UnityEngine;

namespace Base.UI.MessageBox;

[Serializable]
public class MessageBoxIconLinker
{
	public MessageBoxIcon Icon;

	public GameObject Visual;
}
