using UnityEngine;

//Automatically stops a particle system and destroy it after it finished PLAYING THE LOOPED ANIMATION
[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour
{
	public float effectDuration = 2.5f;

	float countdown;

	void OnEnable()
	{
		countdown = effectDuration;
	}
	
	void Update()
	{
		if (countdown > 0)
		{
			countdown -= Time.deltaTime;
			if (countdown <= 0)
			{
				GetComponent<ParticleSystem>().Stop(true);
				
				CFX_Demo_Translate t = gameObject.GetComponent<CFX_Demo_Translate>();
				if(t != null)
					t.enabled = false;
			}
		}
	}
}
