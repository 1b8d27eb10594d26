/*
 * Spawns cars along a set of animations at random intervals scaled by density, and publishes an
 * average light level each frame. Each animation has its own countdown; when it drops below zero a
 * car prefab is instantiated and bound to that animation, and the countdown is refilled with a
 * random gap plus a slowly oscillating term. On the first frame that has a sun, Update calls
 * itself 1000 times with a fixed 0.1 step, advancing the cars spawned during that pass so the
 * scene starts already populated.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarGenerator : MonoBehaviour
{
    public Animation[] anims;
    float[] anm_timers;
    public float density = 1.0f;

    private string[] prefab_cars = new string[] { "car" };

    void GenCar(Animation anm)
    {
        GameObject car = Instantiate(PrefabManager.instance.getPrefab(prefab_cars[UnityEngine.Random.Range(0, prefab_cars.Length)]));
        car.GetComponent<Car>().anm = anm;
        // Cars are tracked only during the prefill pass so fakeupdate can advance them; the list
        // is cleared afterwards.
        if (fillgen)
            cars.Add(car.GetComponent<Car>());
    }

    List<Car> cars;

    Light sun;

    float swarmtimer;
    public static float ambientstrength;

    void Start()
    {
        // Random start phase for the sine term that makes spawning come in waves.
        swarmtimer = Random.Range(1f, 4f);

        cars = new List<Car>();
        anm_timers = new float[anims.Length];
        for (int i = 0; i < anm_timers.Length; i++)
            anm_timers[i] = Random.Range(0.1f, 7) / density;

        faststart = true;
    }

    bool fillgen = false;
    bool faststart;

    void Update()
    {
        // Zero density switches spawning off entirely, because the 0.1 clamp below is never
        // reached.
        if (density == 0)
            return;

        if (sun == null)
        {
            // Waits until the weather system exposes its sun; that frame does nothing else.
            sun = UniStormWeatherSystem_C.instance.sun;
            return;
        }

        if (faststart)
        {
            faststart = false;
            fillgen = true;
            for (int i = 0; i < 1000; i++)
                Update();
            fillgen = false;
            cars.Clear();
        }

        Color luca = sun.color * sun.intensity + RenderSettings.ambientLight;
        // Mean of the red, green and blue channels of sun light plus ambient light, shared through
        // a static field.
        ambientstrength = (luca.r + luca.g + luca.b) / 3;

        if (density < 0.1f)
            density = 0.1f;

        float dt = Time.deltaTime * Game.instance.speedup;
        if (fillgen)
        {
            dt = 0.1f;
            for (int i = 0; i < cars.Count; i++)
                cars[i].fakeupdate(dt);

        }
        swarmtimer += dt / 10;

        for (int i = 0; i < anm_timers.Length; i++)
        {
            anm_timers[i] -= dt / density;
            while (anm_timers[i] < 0)
            {
                // With density 1, the gap is 1–7 plus 0–5 from the sine term, so 1 to 12 seconds;
                // the loop can spawn several cars in one large step.
                anm_timers[i] += Random.Range(1f, 7f) / density + (Mathf.Sin(swarmtimer) * 2.5f + 2.5f) / density;
                GenCar(anims[i]);
            }
        }
    }
}
