/*
 * Spins the object at random speeds of up to 32 degrees per second either way on each axis,
 * picking new speeds every 5 to 10 seconds.
 */
namespace RenderHeads.Media.AVProVideo.Demos
{
	using UnityEngine;

	[RequireComponent(typeof(Transform))]
	public class AutoRotate : MonoBehaviour 
	{
		private float x;
		private float y;
		private float z;
		private float _timer;

		private void Awake()
		{
			Randomise();
		}
		
		private void Update()
		{
			// Multiplying by deltaTime makes the speeds degrees per second whatever the frame
			// rate.
			transform.Rotate(x * Time.deltaTime, y * Time.deltaTime, z * Time.deltaTime);

			_timer -= Time.deltaTime;
			if (_timer <= 0.0f)
			{
				Randomise();
			}
		}

		private void Randomise()
		{
			const float range = 32.0f;
			x = Random.Range(-range, range);
			y = Random.Range(-range, range);
			z = Random.Range(-range, range);
			_timer = Random.Range(5.0f, 10.0f);
		}
	}
}
