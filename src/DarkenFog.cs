/*
 * Switches echo vision on and off from the Darken value. Each frame it publishes Darken,
 * EchovisionDarken and ChangeFogTransition as shader globals. When Darken reaches 1 or falls below
 * it, it toggles PlayerRig echo mode, swaps the TurnOn and TurnOff renderers and switches between
 * the two cameras; EchoOn makes each switch happen once per crossing. JumpEverything moves two
 * sets of transforms in opposite directions and resets the height range around the player.
 */
using UnityEngine;
using jalmebex;

[ExecuteInEditMode()]
public class DarkenFog : MonoBehaviour
{
	public float Darken = 1.0f;
	public MeshRenderer[] TurnOn;
	public MeshRenderer[] TurnOff;

	public float EchovisionDarken = 1.0f;
	public Camera EchovisionCamera;
	public Camera MainCamera;

	public Vector3 ChangeFogTransition = new Vector3(1,1,0);

	public Transform[] StuffToJump;
	public Transform[] CounterJump;
	public float StartHeight = -12;
	public float EndHeight = -55;
	public float jumpAmount = 35;
	public bool EchoOn = false;

	private bool jumped = false;
	private Transform playerRigTransform;

	private Animator _animator;

	private bool reachedGoal;

	/// <summary>
	/// Starts in normal vision with the TurnOn renderers hidden and the TurnOff renderers shown,
	/// matching the default EchoOn of false.
	/// </summary>
	void Awake()
	{
		MainCamera = Camera.main;
		playerRigTransform = GameObject.Find("PlayerRig").transform;
		_animator = GetComponent<Animator>();

		for (int i=0; i < TurnOn.Length; i++)
		{
			TurnOn[i].enabled = false;
		}
		for (int i=0; i < TurnOff.Length; i++)
		{
			TurnOff[i].enabled = true;
		}
	}
	
	void Update()
	{

		// Finds the rig by name again if the stored reference has become null.
		if (playerRigTransform == null)
		{
			playerRigTransform =  GameObject.Find("PlayerRig").transform;
		}

		if (playerRigTransform.position.y < -47)
		{
			reachedGoal = true;
		}

		Shader.SetGlobalFloat("_DarkenFog", Darken);

		// Darken at or above 1 means echo vision; the EchoOn checks mean the swap runs only on the
		// frame the state changes.
		if (Darken >= 1)
		{
			if (EchoOn == false)
			{
				PlayerRig.Instance.EchoMode = true;
				EchoOn = true;

				for (int i=0; i < TurnOn.Length; i++)
				{
					TurnOn[i].enabled = true;
				}
				for (int i=0; i < TurnOff.Length; i++)
				{
					TurnOff[i].enabled = false;
				}
				MainCamera.enabled = false;
				EchovisionCamera.enabled = true;

				_animator.SetTrigger("EchoOn");

			}

		}
		else
		{
			if (EchoOn == true)
			{
				PlayerRig.Instance.EchoMode = false;
				EchoOn = false;

				for (int i=0; i < TurnOn.Length; i++)
				{
					TurnOn[i].enabled = false;
				}
				for (int i=0; i < TurnOff.Length; i++)
				{
					TurnOff[i].enabled = true;
				}

				MainCamera.enabled = true;
				EchovisionCamera.enabled = false;
			}
		}

		Shader.SetGlobalFloat("_EchovisionDarken", EchovisionDarken);
		Shader.SetGlobalVector("_ChangeFogTransition", ChangeFogTransition);
		
		
	}

	void JumpEverything()
	{
		// Runs once per component, since jumped is never reset.
		if (jumped == false)
		{
			jumped = true;
			// StuffToJump rises by jumpAmount and CounterJump drops by it, 35 units each with the
			// default.
			for (int i=0; i < StuffToJump.Length; i++)
			{
				Vector3 newPos = StuffToJump[i].position;
				newPos.y += jumpAmount;
				StuffToJump[i].position = newPos;
			}
			for (int i=0; i < CounterJump.Length; i++)
			{
				Vector3 newPos = CounterJump[i].position;
				newPos.y -= jumpAmount;
				CounterJump[i].position = newPos;
			}
			
			// Keeps the span between the heights: with the defaults -12 and -55 the span is -43,
			// so a player at y -60 gives EndHeight -60 and StartHeight -17.
			float distance = EndHeight - StartHeight;
			
			EndHeight = playerRigTransform.position.y;
			StartHeight = EndHeight - distance;
		}
	}
}
