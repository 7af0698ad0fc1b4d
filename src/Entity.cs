/*
 * Runs a character from button and stick state that the input callbacks store in fields. Update
 * checks the ground and, for the player, works out desiredMove, facing, stamina, camera input and
 * the trailing pieces. FixedUpdate then applies desiredMove through the Rigidbody.
 * MainManager.Instance is shared by every step: it gates play, holds the collect counts and shows
 * or hides the prompts. Grabbing a piece adds its score to CollectAmount, and once that reaches
 * TotalCollectAmount, pressing A ends the game.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Cinemachine;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class Entity : MonoBehaviour
{
	public bool isPlayerControlled;

	[Header("Components")]
	public CinemachineFreeLook m_FreeLook;
	public Animator m_Animator;
	public Collider m_Collider;
	public Rigidbody m_Rigidbody;
	public Transform m_MoveSpace;
	public Transform m_GroundChecker;
	public Transform m_Follower;
	public LayerMask m_GroundLayers;

	[Header("Input")]
	public Vector2 m_InputMove;
	public Vector2 m_InputLook;
	public bool buttonB;
	public bool buttonX;
	public bool buttonA;

	[Header("Settings")]
	public float movementSpeed = 3.0f;
	public float animSpeed = 8.0f;
	public float rotationSpeed = 0.1f;
	public float groundDistance = 0.2f;
	public float moveThreshold = 0.1f;
	public float maxStamina = 100f;            
	public float staminaRecoveryRate = 10f;

	[Header("Combat")]
	public int m_Health = 5000;
	public int m_Attack = 1000;
	public int m_Defence = 100;

	[Header("Pieces")]
	public List<Piece> collectedPieces = new List<Piece>();

	[Header("Runtime")]
	public Vector3 desiredMove;
	public bool isGrounded;
	public bool blockRotation;
	public bool canCheckRepair;
	public float turnSmoothVelocity;

	public Piece currentPiece;

	/// <summary>
	/// Multiplied into the FixedUpdate step; it is 1.5 while sprinting and 1 otherwise.
	/// </summary>
	float speedModifier = 1f;
	float currentStamina;
	/// <summary>
	/// Set when stamina hits 0 and cleared only when it is back at maxStamina, so sprinting stays
	/// blocked through the whole refill.
	/// </summary>
	bool exhaustedStamina;
	bool isJumping, isSprinting;

	MainInputActions inputActions;

	public enum WeaponType
	{
		Unarmed
	}

	public void Initialize(string id)
	{

	}

	public void Update()
	{
		// Ground checks, input latching and prompts all pause while the game isn't playing.
		if (!MainManager.Instance.isPlaying)
		{
			return;
		}
		if (isGrounded)
		{
			// The jump is only latched on the ground, and MoveAndRotate clears it once the jump is
			// applied.
			isJumping = buttonX;
		}
		isSprinting = buttonB;
		Ground();
		if (isPlayerControlled)
		{
            MoveAndRotate(m_InputMove);
            CameraControl();
            // UpdatePieces shows or hides the pickup prompt first, so the repair prompts below are
            // issued after it each frame.
            UpdatePieces();
            if(MainManager.Instance.CollectAmount >= MainManager.Instance.TotalCollectAmount)
            {
                MainManager.Instance.ShowInteract("Repair!");
                if (buttonA)
                    MainManager.Instance.EndGame(true);
            }
            if (canCheckRepair)
            {
                MainManager.Instance.ShowInteract("Cannot Repair...");
            }
        }
	}

	public void FixedUpdate()
	{
		if (!MainManager.Instance.isPlaying)
		{
			return;
		}
		if (!blockRotation)
		{
			// With full input, speed 3, sprint 1.5 and a 0.02 s step, the body moves 0.09 units.
			// blockRotation gates this movement, not rotation.
			m_Rigidbody.MovePosition(m_Rigidbody.position + desiredMove * movementSpeed * speedModifier * Time.fixedDeltaTime);
		}
	}

	public void Ground()
	{
		// Triggers are ignored, so trigger volumes such as ActionTrigger don't count as ground.
		isGrounded = Physics.CheckSphere(m_GroundChecker.position, groundDistance, m_GroundLayers, QueryTriggerInteraction.Ignore);

		if (isGrounded)
		{
			m_Animator.SetInteger("Jumping", 0);
		}
		else
		{
			// While airborne, adds a downward acceleration equal to groundDistance (0.2 by
			// default).
			m_Rigidbody.AddForce(-Vector3.up * groundDistance, ForceMode.Acceleration);
		}
	}

	public void MoveAndRotate(Vector2 input)
	{
		// Taken before backward input is halved, so the threshold test uses the raw stick.
		float sqrMag = input.sqrMagnitude;

		// Backward input moves at half speed: (0, -1) becomes (0, -0.5).
		if (input.y < 0f)
			input.y *= 0.5f;

		desiredMove = input.x * m_MoveSpace.right + input.y * m_MoveSpace.forward;
		// Flattening drops the vertical tilt of m_MoveSpace, so the horizontal length can shrink.
		desiredMove.y = 0;

		// Projects the move onto the character's own axes for the animator; full forward gives
		// Velocity Z of 8 with the default animSpeed.
		float velZ = Vector3.Dot(transform.forward, desiredMove) * animSpeed;
		float velX = Vector3.Dot(transform.right, desiredMove) * animSpeed;

		m_Animator.SetFloat("Velocity Z", velZ, 0.1f, Time.deltaTime);
		m_Animator.SetFloat("Velocity X", velX, 0.1f, Time.deltaTime);

		if (sqrMag > moveThreshold)
		{
			m_Animator.SetBool("Moving", true);

			// Heading is measured from m_MoveSpace forward: input (1, 0) gives 90 degrees plus
			// that transform's yaw.
			float targetAngle = Mathf.Atan2(input.x, input.y) * Mathf.Rad2Deg + m_MoveSpace.eulerAngles.y;
			transform.eulerAngles = Vector3.up * Mathf.SmoothDampAngle(transform.eulerAngles.y, targetAngle, ref turnSmoothVelocity, rotationSpeed);

			if (isSprinting && !exhaustedStamina)
			{
				speedModifier = 1.5f;
				m_Animator.SetBool("Sprint", true);
				// Drains at staminaRecoveryRate per second, so 100 stamina at rate 10 lasts 10 s
				// of sprinting.
				currentStamina -= Time.deltaTime * staminaRecoveryRate;

			}
			else
			{
				speedModifier = 1.0f;
				m_Animator.SetBool("Sprint", false);
			}
		}
		else
		{
			m_Animator.SetBool("Moving", false);
		}

		// Refills whenever B is released, moving or not; holding B while standing still neither
		// drains nor refills.
		if (!isSprinting)
			currentStamina += Time.deltaTime * staminaRecoveryRate;

		if (isJumping)
		{
			m_Animator.SetInteger("Jumping", 1);
			// Replaces the whole velocity, so any horizontal Rigidbody velocity is dropped too.
			m_Rigidbody.velocity = Vector3.up * 10;
			isJumping = false;
		}

		if (currentStamina <= 0f)
			exhaustedStamina = true;
		else if (currentStamina >= maxStamina)
			exhaustedStamina = false;

		// While exhausted, the refill runs at triple rate with B released (1x + 2x), so 0 to 100
		// at rate 10 takes about 3.3 s.
		if (exhaustedStamina)
			currentStamina += Time.deltaTime * staminaRecoveryRate * 2;

		currentStamina = Mathf.Clamp(currentStamina, 0f, maxStamina);

		MainManager.Instance.UpdateStamina(currentStamina / maxStamina, exhaustedStamina);
	}

	public void CameraControl()
	{
		m_FreeLook.m_XAxis.m_InputAxisValue = m_InputLook.x;
		m_FreeLook.m_YAxis.m_InputAxisValue = m_InputLook.y;
	}

	public void UpdatePieces()
	{
		for (int i = 0; i < collectedPieces.Count; i++)
		{
			Piece p = collectedPieces[i];
			// The step is dt * 10 / m_Score, so high-score pieces trail slower; a score of 0 gives
			// infinity, which Lerp clamps to an instant snap.
			p.transform.position = Vector3.Lerp(p.transform.position, m_Follower.position, Time.deltaTime * (10f / p.m_Score));
		}
		if (currentPiece != null)
		{
			MainManager.Instance.ShowInteract("Pickup!");
		}
		else
		{
			MainManager.Instance.HideInteract();
		}
    }

    /// <summary>
    /// The Down and Up callbacks mirror each button: performed sets the flag and canceled clears
    /// it.
    /// </summary>
    public void OnButtonA_Down(InputAction.CallbackContext context)
	{
		buttonA = true;
	}

	public void OnButtonB_Down(InputAction.CallbackContext context)
	{
		buttonB = true;
	}

	void OnButtonX_Down(InputAction.CallbackContext context)
	{
		buttonX = true;
	}

	public void OnButtonA_Up(InputAction.CallbackContext context)
	{
		buttonA = false;
	}

	public void OnButtonB_Up(InputAction.CallbackContext context)
	{
		buttonB = false;
	}

	void OnButtonX_Up(InputAction.CallbackContext context)
	{
		buttonX = false;
	}

	public void GrabPiece(Piece piece)
	{
		// A piece already collected is ignored; otherwise it is collected at once, leaving
		// currentPiece null again.
		if (!collectedPieces.Contains(piece))
		{
			currentPiece = piece;
			CollectPiece();
		}
	}

	public void RemovePiece(Piece piece)
    {
        if (!collectedPieces.Contains(piece))
        {
            currentPiece = null;
        }
    }

	/// <summary>
	/// Requires a non-null currentPiece.
	/// </summary>
	public void CollectPiece()
	{
		collectedPieces.Add(currentPiece);
        MainManager.Instance.CollectAmount += currentPiece.m_Score;
        currentPiece = null;
    }



	#region Unity States

	public void Awake()
	{
		if (isPlayerControlled)
		{
			inputActions = new MainInputActions();
			inputActions.Player.Move.performed += ctx => m_InputMove = ctx.ReadValue<Vector2>();
			// Canceled reads the value that comes with the release, resetting the stored stick.
			inputActions.Player.Move.canceled += ctx => m_InputMove = ctx.ReadValue<Vector2>();

			inputActions.Player.Look.performed += ctx => m_InputLook = ctx.ReadValue<Vector2>();
			inputActions.Player.Look.canceled += ctx => m_InputLook = ctx.ReadValue<Vector2>();

			inputActions.Player.ButtonA.performed += OnButtonA_Down;
			inputActions.Player.ButtonA.canceled += OnButtonA_Up;

			inputActions.Player.ButtonB.performed += OnButtonB_Down;
			inputActions.Player.ButtonB.canceled += OnButtonB_Up;

			inputActions.Player.ButtonX.performed += OnButtonX_Down;
			inputActions.Player.ButtonX.canceled += OnButtonX_Up;
		}

		// Stamina starts full for every entity.
		currentStamina = maxStamina;
    }

    public void Start()
    {
		// Registration lets House.Restore clear this entity's pieces.
		MainManager.Instance.entities.Add(this);
    }
    public void OnEnable()
	{
		// inputActions exists only for player-controlled entities, so the same check guards every
		// use.
		if (isPlayerControlled)
		{
			inputActions.Enable();
		}
	}

	public void OnDisable()
	{
		if (isPlayerControlled)
		{
			inputActions.Disable();
		}
	}
    #endregion
}
