// Stand-in for Unity's standard assets image effects (part MEDIA), written from the game's calls: plain Behaviours, nothing drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Antialiasing : Behaviour { }
	public class VignetteAndChromaticAberration : Behaviour { }
	public class Bloom : Behaviour { }
	public class ColorCorrectionLookup : Behaviour { }
}
