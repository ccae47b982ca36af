/*
 * Tests two spawners and a shield by building each on a freshly reset host and driving game time
 * with Host.Frame and Host.Run. Each test then checks pooled objects, their positions or the
 * shield's visibility. World.Reset runs first in each test, so no objects or queued timers carry
 * over.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// 001_part's spawners and 002_part's shield.
	/// </summary>
	public class PartsTests
	{
		/// <summary>
		/// The spawner tests check positions against this half-height of 10: their spawn row is
		/// expected at y = -10 * aspect.
		/// </summary>
		static Camera Camera()
		{
			var cam = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 10;
			return cam;
		}

		[Fact]
		public void FoodPoolsTwoOfEachAndActivatesOneOfTheFirstThreeEachSecond()
		{
			World.Reset();
			var cam = Camera();
			var food = Host.Apply(new GameObject("Food", typeof(Create_Food)).GetComponent<Create_Food>(), new
			{
				Food_Cb = Host.Prefab("Cube"),
				Food_Cylind = Host.Prefab("Cylinder"),
				Food_Sph = Host.Prefab("Sphere"),
				cam,
			});

			// One short frame lets the spawner build its pool. Three prefabs with two copies each
			// make six, and all of them start inactive.
			Host.Frame(0.02f);
			Assert.Equal(6, food.Food_List.Count);
			Assert.Equal(new[] { "Cube(Clone)", "Cylinder(Clone)", "Sphere(Clone)" }, food.Food_List.Take(3).Select(f => f.name));
			Assert.All(food.Food_List, f => Assert.False(f.activeInHierarchy));

			// Nothing is out at 0.92 s and exactly one object is out at 1.12 s, so the first
			// activation falls between those times.
			Host.Run(0.9f);
			Assert.All(food.Food_List, f => Assert.False(f.activeInHierarchy));
			Host.Run(0.2f);
			Assert.Single(food.Food_List, f => f.activeInHierarchy);

			Host.Run(10f);
			var active = food.Food_List.Where(f => f.activeInHierarchy).ToList();
			// Only the first three pooled objects, one of each prefab, are ever activated.
			Assert.All(active, f => Assert.True(food.Food_List.IndexOf(f) < 3));
			foreach (var f in active)
			{
				Assert.InRange(f.transform.position.x, -5f, 5f);
				Assert.Equal(-10f * cam.aspect, f.transform.position.y, 3);
			}
		}

		[Fact]
		public void ObstaclesTakeTheirOwnLaneEveryOneOrTwoSeconds()
		{
			World.Reset();
			var cam = Camera();
			var spawner = Host.Apply(new GameObject("Obstacles", typeof(Create_Obstacle)).GetComponent<Create_Obstacle>(), new { Obstacle = Host.Prefab("Obstacle") });

			Host.Frame(0.02f);
			Assert.Equal(3, spawner.Obstacle_List.Count);
			Assert.All(spawner.Obstacle_List, o => Assert.False(o.activeInHierarchy));

			Host.Run(0.9f);
			Assert.All(spawner.Obstacle_List, o => Assert.False(o.activeInHierarchy));
			Host.Run(1.2f);
			Assert.Contains(spawner.Obstacle_List, o => o.activeInHierarchy);

			Host.Run(10f);
			for (int i = 0; i < 3; i++)
			{
				var o = spawner.Obstacle_List[i];
				if (o.activeInHierarchy)
				{
					// Each slot keeps its own lane: i = 0 gives x = -6.667, i = 1 gives 0 and i =
					// 2 gives 6.667.
					Assert.Equal((i - 1) * 10f * 2 / 3, o.transform.position.x, 3);
					Assert.Equal(-10f * cam.aspect, o.transform.position.y, 3);
				}
			}
		}

		[Fact]
		public void ShieldHidesFiveSecondsAfterTheLastSetAndPausesWithTime()
		{
			World.Reset();
			var go = new GameObject("Shield", typeof(Renderer), typeof(PlayerShieldCTRL));
			var shield = go.GetComponent<PlayerShieldCTRL>();
			Host.Frame(0.02f);

			shield.setShield();
			Assert.True(shield.isSetted());
			Assert.True(go.GetComponent<Renderer>().enabled);

			// The second set at 4 s restarts the countdown, so at 8 s the shield is 4 s old and
			// still shown.
			Host.Run(4f);
			shield.setShield();
			Host.Run(4f);
			Assert.True(shield.isSetted());
			// Zero-length frames advance no game time, so the shield cannot expire during them.
			for (int i = 0; i < 100; i++)
			{
				Host.Frame(0f);
			}
			Assert.True(shield.isSetted());

			// Another 1.1 s makes the last set 5.1 s old, which is past five seconds.
			Host.Run(1.1f);
			Assert.False(shield.isSetted());
			Assert.False(go.GetComponent<Renderer>().enabled);
		}
	}
}
