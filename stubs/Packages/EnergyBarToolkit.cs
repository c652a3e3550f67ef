// Stand-in for the Energy Bar Toolkit asset: a bar that holds its values and its colour.
using UnityEngine;

namespace EnergyBarToolkit {
	public class EnergyBar : MonoBehaviour {
		public int valueCurrent = 100;
		public int valueMin = 0;
		public int valueMax = 100;

		public void SetValueMax (int max) { valueMax = max; SetValueCurrent (valueCurrent); }
		public void SetValueMin (int min) { valueMin = min; SetValueCurrent (valueCurrent); }
		public void SetValueCurrent (int current) { valueCurrent = Mathf.Clamp (current, valueMin, valueMax); }
	}

	public class FilledRendererUGUI : MonoBehaviour {
		public Color spriteBarColor = Color.white;
	}

	public class MadPanel : MonoBehaviour { }
}
