/*
 * Checks single game classes in the simulated engine: language tables, the pointer's magnification
 * panel, a spline's world points and directions, and the search for an enabled component up from a
 * collider. Scenes are built with Scene.Load and Scene.Object, and named fields are filled with
 * Scene.Set. The loop is stepped once where a component's start must run before the checks.
 */
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class GameClassTests : EngineTest
	{
		[Fact]
		public void TheLanguageManagerReadsEachLanguageFromTheShippedTables()
		{
			try
			{
				Scene.Load("Text", () => Scene.Object("Language", null, typeof(LanguageManager)));
				PlayerLoop.Step();
				LanguageManager.Instance.CollectText();
				// Language 3 is chosen after CollectText has read every table. The finally puts
				// the static language back to 0 for other tests.
				LanguageManager.language = 3;

				// Resume is expected as ID 1 in the UI table, which holds 74 entries. The credit
				// and subtitle tables are checked the same way.
				int resume = LanguageManager.LookUpStringID(ContentType.UI, "Resume");
				Assert.Equal(1, resume);
				Assert.Equal("[de] Resume", LanguageManager.Instance.GetText(ContentType.UI, resume));
				Assert.Equal(74, LanguageManager.Instance.GetTotal(ContentType.UI));
				Assert.Equal("[de] Thanks, \"everyone\"", LanguageManager.Instance.GetText(ContentType.Credit, 1));
				Assert.Equal(2, LanguageManager.Instance.GetTotal(ContentType.Subtitle));
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { LanguageManager.language = 0; }
		}

		[Fact]
		public void ThePointerShowsItsMagnificationPanelWhenAskedAndHidesItAgain()
		{
			UIPointer pointer = Scene.Object("Pointer", null, typeof(UIPointer)).GetComponent<UIPointer>();
			GameObject mag = Scene.Object("Mag", pointer.transform);
			Scene.Object("Dynamic Text", mag.transform, typeof(TMPro.TextMeshProUGUI));
			// The panel, depth and temp objects are set before the first step, and after that step
			// the panel starts hidden.
			Scene.Set(pointer, "_mag", mag);
			Scene.Set(pointer, "_depth", Scene.Object("Depth", pointer.transform));
			Scene.Set(pointer, "_temp", Scene.Object("Temp", pointer.transform));
			PlayerLoop.Step();
			Assert.False(mag.activeSelf);

			pointer.ShowMag();
			Assert.True(mag.activeSelf);
			pointer.HideMag();
			Assert.False(mag.activeSelf);
		}

		[Fact]
		public void ASplineGivesItsPointsAndDirectionsInTheWorld()
		{
			BezierSpline spline = null;
			Scene.Load("Spline", () =>
			{
				var go = Scene.Object("Path", null, typeof(BezierSpline));
				go.transform.position = new Vector3(10f, 0f, 0f);
				go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
				spline = go.GetComponent<BezierSpline>();
				Scene.Set(spline, "points", new[] {
					new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 2), new Vector3(2, 0, 2),
					new Vector3(3, 0, 2), new Vector3(4, 0, 3), new Vector3(4, 0, 4) });
			});

			// Local +z is world +x and local +x is world -z.
			AssertNear(new Vector3(10f, 0f, 0f), spline.GetPoint(0f));
			AssertNear(Vector3.right, spline.GetDirection(0f));
			// With the path at x 10 turned 90°, the local point (2,0,2) at t 0.5 maps to world
			// (12,0,-2), and the end (4,0,4) maps to (14,0,-4).
			AssertNear(new Vector3(12f, 0f, -2f), spline.GetPoint(0.5f));
			// At t 0.5 the curve heads from (2,0,2) toward (3,0,2), along local +x, which the turn
			// makes world -z.
			AssertNear(Vector3.back, spline.GetDirection(0.5f));
			AssertNear(new Vector3(14f, 0f, -4f), spline.GetPoint(1f));
			AssertNear(Vector3.right, spline.GetDirection(1f));
			Assert.Equal(0, spline.GetPointIndex(0.25f));
			Assert.Equal(1, spline.GetPointIndex(0.75f));
			Assert.Equal(6, spline.LastPointIndex);
		}

		static void AssertNear(Vector3 expected, Vector3 actual)
		{
			// Compares within 1e-4, since the rotated points carry rounding.
			Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void TheBeamFindsTheFirstEnabledComponentUpFromTheCollider()
		{
			Zone outer = null, inner = null;
			SphereCollider collider = null;
			Scene.Load("Parents", () =>
			{
				var top = Scene.Object("Whale", null, typeof(Zone));
				var body = Scene.Object("Body", top.transform, typeof(Zone), typeof(SphereCollider));
				outer = top.GetComponent<Zone>();
				inner = body.GetComponent<Zone>();
				inner.enabled = false;
				collider = body.GetComponent<SphereCollider>();
			});

			// The Zone on the collider's own object is disabled, so the search is expected to pass
			// it and return the parent's. With both disabled it returns null.
			Assert.Same(outer, ObjectUtil.GetEnabledComponentInParent<Zone>(collider));
			outer.enabled = false;
			Assert.Null(ObjectUtil.GetEnabledComponentInParent<Zone>(collider));
		}
	}
}
