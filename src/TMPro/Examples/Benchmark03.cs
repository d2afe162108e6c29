/*
 * Benchmark script that on Start spawns NumberOfNPC objects at the origin, each showing a yellow
 * "@" at size 96, using TextMeshPro when SpawnType is 0 and a legacy TextMesh with TheFont
 * otherwise.
 */
using UnityEngine;


namespace TMPro.Examples
{
	public class Benchmark03 : MonoBehaviour
	{
		public int SpawnType;
		public int NumberOfNPC = 12;
		public Font TheFont;


		void Awake()
		{
		}


	
		void Start()
		{
			for (int i = 0; i < NumberOfNPC; i++)
			{
				if (SpawnType == 0)
				{
					GameObject go = new GameObject();
					go.transform.position = new Vector3(0, 0, 0);
																		  
					TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
					textMeshPro.alignment = TextAlignmentOptions.Center;
					textMeshPro.fontSize = 96;
					textMeshPro.text = "@";
					textMeshPro.color = new Color32(255, 255, 0, 255);
				}
				else
				{
					GameObject go = new GameObject();
					go.transform.position = new Vector3(0, 0, 0);
					
					TextMesh textMesh = go.AddComponent<TextMesh>();						
					// This path needs TheFont set, because its material goes onto the renderer
					// that adding a TextMesh brings with it.
					textMesh.GetComponent<Renderer>().sharedMaterial = TheFont.material;
					textMesh.font = TheFont;
					textMesh.anchor = TextAnchor.MiddleCenter;
					textMesh.fontSize = 96;				
					textMesh.color = new Color32(255, 255, 0, 255);
					textMesh.text = "@";
				}
			}

		}



	}



}
