// Stand-in for the Simple Waypoint System asset: a mover that walks an object through a path's waypoints.
using UnityEngine;

namespace SWS {
	// The path container: its children are the waypoints, in order.
	public class PathManager : MonoBehaviour { }

	public class splineMove : MonoBehaviour {
		public PathManager pathContainer;
		public float speed = 5f;
		int next = -1;

		public void StartMove () {
			if (pathContainer == null || pathContainer.transform.childCount == 0) return;
			transform.position = pathContainer.transform.GetChild (0).position;
			next = 1;
		}

		void Update () {
			if (next < 0 || pathContainer == null) return;
			if (next >= pathContainer.transform.childCount) { next = -1; return; }
			Vector3 target = pathContainer.transform.GetChild (next).position;
			transform.position = Vector3.MoveTowards (transform.position, target, speed * Time.deltaTime);
			if (transform.position == target) next++;
		}
	}
}
