/*
 * Keeps one scene-wide manager that lets a single route object, with its box collider, be active
 * at a time. It starts at startAtIndex and moves one route forward with each NextRoute call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace jalmebex {
	[ExecuteInEditMode]
public class RouteManager : MonoBehaviour {


		public InteractiveObject[] routes;
		public int _routeIndex;
        public int startAtIndex;
        private static RouteManager _instance;
        public static RouteManager Instance
        {
            get
            {
                return _instance;
            }
        }
        // Use this for initialization
       void Awake () {


            // A second instance destroys its own GameObject at once, so the first one awake stays
            // the singleton.
            if (_instance != null)
            {
                DestroyImmediate(this.gameObject);
                return;
            }
            _instance = this;

            _routeIndex = startAtIndex;
            EnableRoute();	
		}

        void EnableRoute()
        {
            for(int i = 0; i < routes.Length; i++)
            {
                routes[i].enabled = false;
                routes[i].GetComponent<BoxCollider>().enabled = false;
            }

            // Past the last route, every route stays disabled; with 3 routes, an index of 3 leaves
            // none active.
            if (_routeIndex<routes.Length)
            {
                routes[_routeIndex].enabled = true;
                routes[_routeIndex].GetComponent<BoxCollider>().enabled = true;
            }


        }


        public  void NextRoute()
        {
            _routeIndex +=1;
            EnableRoute();

        }
	}
}
