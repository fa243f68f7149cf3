/*
 * Holds the lens colour for the lens check, published through a static Instance set in Start and
 * optionally drawn at random.
 */
using UnityEngine;

public class EyeLensCheck : MonoBehaviour {
    public static EyeLensCheck Instance;

    public enum LensIndex
    {
        LIGHTBLUE,
        GREEN,
        PURPLE,
        DARKBLUE,
        ORANGE,
        YELLOW
    }
    public bool IsRandomIndex;
    public LensIndex CurLensIndex;
	// Use this for initialization
	void Start () {
        Instance = this;

        if (IsRandomIndex)
        {
            // The upper bound is exclusive, so 0 to 5 covers all six values.
            int index = Random.Range(0, 6);
            CurLensIndex = (LensIndex)index;
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
