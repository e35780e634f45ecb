/*
 * Swaps a material for a replacement and exposes an integer order alongside it.
 */
using UnityEngine;
namespace SoftMasking
{
	public interface IMaterialReplacer
	{
		int order { get; }

		Material Replace(Material material);
	}
}
