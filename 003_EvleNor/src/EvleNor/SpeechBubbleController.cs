using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TextFx;
using UnityEngine.UI;

namespace EvleNor
{
	/// <summary>
	/// Attaches to the Speech Bubble prefab, and handles displaying and control of it.
	/// </summary>
	public class SpeechBubbleController : MonoBehaviour
	{
		/// <summary>
		/// Seconds left on the current line; Update advances to the next line or closes the bubble
		/// once this reaches zero.
		/// </summary>
		private float countdown = 0.0f;

		/// <summary>
		/// How long to fade text in seconds
		/// </summary>
		public float			timeToDisplay = 3.5f; 
		/// <summary>
		/// Extra seconds per 100 characters, scaled by the reader's speed setting. For a
		/// 200-character line with no voice and readSpeed 1, that is 3.5 + 1.5 * 2 = 6.5 seconds.
		/// </summary>
		public float			additionalTimePer100Chars = 1.5f;
		public bool				facePlayer = true;
		public float			rotationSpeed = 25.0f;
		public bool				lockYrotation = true;
		protected bool			shrinkToFit = false;
		protected bool			moveToFit = true;
		public bool				isMoving = false;
		public Vector3			minMovement = new Vector3(-0.1f, -0.5f, -0.1f);
		public Vector3			maxMovement = new Vector3(0.1f, 0.3f, 0.1f);
		protected Vector3		movingTarget;
		public float			lookingOffset = 17.0f;
		public TextFxTextMeshProUGUI			textRenderer;
		public string			npcName = "";
		public UnityEngine.UI.Image[] 			textBubbleImages;
		public bool				isOpen;
		public GameObject		debugPrefab;
		protected Vector3		originalScale;
		protected Vector3		originalPosition;
		protected List<SpeechLine> lines;
		protected int			currentLine;
		/// <summary>
		/// Beyond this camera distance, in metres, the open bubble hides its text and background
		/// but keeps counting down.
		/// </summary>
		protected float			maxViewDistance = 6.0f;
		public Conversationalist npc; // just a reference to assign to each line
		public float 			predictedTalkTime = 0.0f; // this is the time that the speech bubble is on
		public bool 			ignoreMaxViewDistance = false;
		/// <summary>
		/// SetMoveTarget only repositions the bubble when the head is within this many metres of
		/// it.
		/// </summary>
		private static float	MAX_MOVE_DISTANCE = 2f;
		private bool			firstFrameRendered = false;

		protected virtual void Awake()
		{
			if (textRenderer == null) textRenderer = GetComponentInChildren<TextFxTextMeshProUGUI>();
			if (textBubbleImages == null || textBubbleImages.Length == 0) textBubbleImages = GetComponentsInChildren<UnityEngine.UI.Image>();

			// Disable these by default
			RenderBubbleImages(false);

			if (textRenderer == null) Debug.LogError("SpeechBubbleController::Awake:: Couldn't find a UI.Text element in the children of " + gameObject, gameObject);
			if (textBubbleImages == null) Debug.Log("SpeechBubbleController::Awake:: Couldn't find a UI.Image element in the children of " + gameObject);

			// Captured once here; Close, SetText and the non-moving branch of Update all restore
			// the bubble to this scale and position.
			originalScale = transform.localScale;
			originalPosition = transform.localPosition;

			// Plays a dummy animation once so TextFx is warmed up before the first real line.
			// StopPrewarm hides it again after the first rendered frame.
			textRenderer.enabled = true; // make sure everything is enabled just to prewarn the animation without it showing anything.
			textRenderer.SetText("prewarm");
			textRenderer.AnimationManager.PlayAnimation(0f, 0);
			// Gives the warm-up text a short countdown, but it only advances anything if isOpen is
			// set.
			countdown = 0.1f;
		}

		private void OnManagerLoaded()
		{
		}

		void Update()
		{
			if (isOpen == true)
			{
				countdown -= Time.deltaTime;

				if (countdown <= 0.0f)
				{
					// Advances through the lines in order. After the last line, or when lines is
					// null (a single override line), the bubble closes.
					if (lines != null && currentLine < lines.Count - 1)
					{
						currentLine++;
						SetLine(lines[currentLine]);
						if (!isOpen) return;
					}
					else
					{
						Close();
						return;
					}
				}

				if (isMoving)
				{
					MoveToFit();
				}
				else
				{
					transform.localPosition = originalPosition;
					transform.localScale = originalScale;
				}

				if (facePlayer) FacePlayer(true);
				if (shrinkToFit) ShrinkToFit();

				// Only re-enables rendering when it is currently off, so the images are not
				// restyled every frame.
				if (Camera.main != null && !ignoreMaxViewDistance && Vector3.Distance(Camera.main.transform.position, gameObject.transform.position) > maxViewDistance) // hide the text just by disabling the background image
				{
					RenderBubbleImages(false);
					textRenderer.enabled = false;
				}
				else
				{
					if (textRenderer.enabled == false)
					{
						RenderBubbleImages(true);
						textRenderer.enabled = true;
					}
				}
			}

			// Runs once, even if the bubble was never opened, to end the warm-up started in Awake.
			if (!firstFrameRendered)
			{
				firstFrameRendered = true;
				StartCoroutine(StopPrewarm());
			}
		}

		private IEnumerator StopPrewarm()
		{
			// Waits for the end of the frame so the warm-up text is drawn once before being
			// disabled.
			yield return new WaitForEndOfFrame();
			textRenderer.enabled = false;
		}

		/// <summary>
		/// Turn off the speech bubble.
		/// </summary>
		public void Close()
		{
			isOpen = false;
			shrinkToFit = false;
			// Clears the interaction flags set by SetInteracting, so the next open neither shrinks
			// nor moves the bubble unless they are set again.
			moveToFit = false;
			isMoving = false;
			RenderBubbleImages(false);
			textRenderer.enabled = false;
			transform.localPosition = originalPosition;
			transform.localScale = originalScale;
		}

		/// <summary>
		/// Sets the speech via a series of speech lines, each with text, duration, animations to play, and sound to play.
		/// </summary>
		/// <param name="lines">Lines.</param>
		public void SetSpeech(List<SpeechLine> lines)
		{
			this.lines = lines;
			// A null or empty list stores the list but leaves the current bubble state and
			// predictedTalkTime unchanged.
			if (lines != null && lines.Count > 0)
			{
				currentLine = 0;
				SetLine(lines[currentLine]);
				predictedTalkTime = 0.0f;
				// calculate length that the speech bubble is active.
				foreach (SpeechLine line in lines)
				{
					if (line.voice != null)
					{
						predictedTalkTime += line.voice.length + AccessibilitySettingsMenu.readSpeed * (additionalTimePer100Chars * ((float)(line.text != null ? line.text.Length : 0) / 100.0f));
					}
					else
					{
						predictedTalkTime += AccessibilitySettingsMenu.readSpeed * ((timeToDisplay) + additionalTimePer100Chars * ((float)(line.text != null ? line.text.Length : 0) / 100.0f));
					}
				}
			}
		}

		protected void SetLine(SpeechLine line)
		{
			// Always shows lines[currentLine]; the line argument only serves as a null check.
			if (line != null && lines.Count > currentLine)
			{
				SpeechLine selection = lines[currentLine];
				if (selection.text != null)
					SetText(selection.text, GetLineDuration(selection));
				if (selection.animations != null)
					selection.animations.UpdateAnimationState();
				if (npc != null)
				{
					// Make Conversationalist play the line's voice and animations through their avatar.
					// Then tell the SpeechBubbleController to show the SpeechLine's text at the same time.
					npc.PlayVoice(selection.voice, selection.text, GetLineDuration(selection));
					if (npc.walker != null)
						npc.walker.SetLookAtTarget(selection.lookAt);
				}
			}
			else
			{
				// Shouldn't call SetLine on a null line.
				Debug.Log("SpeechBubbleController::SetLine::Trying to play a line that doesn't exist.");
			}
		}

		// This private void is used by the speech bubble to show the actual speech text.
		protected void SetText(string tex, float duration)
		{
			// An empty string closes the bubble instead of showing an empty box. A null string
			// throws here.
			if (tex.Equals(""))
			{
				Close();
				return;
			}
			if (npc != null)
				tex = npc.VariableSubstitution(tex); // make variable substitution on a per-line basis
			transform.localPosition = originalPosition;
			transform.localScale = originalScale;
			// Starts the countdown that Update uses to advance to the next line.
			countdown = duration;
			isOpen = true;
			RenderBubbleImages(true);

			// If there is a non-null text render
			if (textRenderer != null)
			{
				textRenderer.enabled = true;
				// using text fx so we can get the 3d effect on it.
				textRenderer.SetText(tex);
				textRenderer.AnimationManager.PlayAnimation(0f, 0);

				// and force the spinner to update (HACK)
				GetFontSize spinner = textRenderer.transform.GetComponent<GetFontSize>();
				if (spinner != null) spinner.OnEnable();
			}

			// moveToFit is false after Close until SetInteracting turns it back on while the
			// bubble is closed.
			if (moveToFit)  SetMoveTarget();
			FacePlayer(true);

			// Save chat logs of NPC and player interactions.
			if(Globals.chat != null)
				Globals.chat.ChatMessage(npcName, tex);
		}

		public void SetTextOverride(SpeechLine line)
		{
			/* if a handler wants to override a line manually, we should do it as 1 line. 
			 */
			lines = null;
			SetText(line.text, GetLineDuration(line));
		}

		/// <summary>
		/// Set facing direction to face the player.
		/// </summary>
		/// <param name="instant">If set to <c>true</c> instant.</param>
		public void FacePlayer(bool instant = false)
		{
			if (Globals.playerManager.headAttachment != null)
			{
				Vector3 v;
				// Flattens the direction onto the head's height so the bubble turns only around
				// the vertical axis.
				if (lockYrotation)
					v = (new Vector3(Globals.playerManager.headAttachment.transform.position.x, Globals.playerManager.headAttachment.transform.position.y, Globals.playerManager.headAttachment.transform.position.z) - new Vector3(transform.position.x, Globals.playerManager.headAttachment.transform.position.y, transform.position.z)).normalized;
				else 
					v = (Globals.playerManager.headAttachment.transform.position - transform.position).normalized;

				// Points the bubble's forward axis away from the player, so the front of the UI
				// faces the head.
				Quaternion Q = Quaternion.LookRotation(-v);
				if (!instant)
					transform.rotation = Quaternion.Lerp(transform.rotation, Q, Time.deltaTime * rotationSpeed);
				else
					transform.rotation = Q;
			}
		}

		/// <summary>
		/// Squash the speech bubble to fit in the user's view frustum.
		/// </summary>
		public void ShrinkToFit()
		{
			if (Camera.main != null)
			{
				// Frustum height at the bubble's distance. With a 60 degree field of view at 0.5 m
				// this is about 0.58, so the scale becomes 0.58 of the original.
				float height = 2.0f * Vector3.Distance(Camera.main.transform.position, transform.position) * Mathf.Tan(Mathf.Deg2Rad * (Camera.main.fieldOfView * 0.5f));

				if (height < 1) // occupy at most 1 meters worth 
				{
					transform.localScale = new Vector3(originalScale.x * height, originalScale.y * height, originalScale.z * height);	
				}
				else
				{
					transform.localScale = originalScale;
				}
			}
		}

		// called once when the speech bubble starts.
		public void SetMoveTarget()
		{
			if (Globals.playerManager.headAttachment != null)
			{
				Vector3 target = Globals.playerManager.headAttachment.transform.position;
				float dist = Vector3.Distance(Globals.playerManager.headAttachment.transform.position, transform.position);

				// cast a ray forward from the head, pitched by the looking offset.

				Globals.playerManager.headAttachment.transform.Rotate(new Vector3(-lookingOffset, 0, 0));

				Vector3 timeEnds = Globals.playerManager.headAttachment.transform.forward * dist;

				// target is where they would desire you to place it.. but it is pitched down relative to the avatar.
				Vector3 forwardINdirectionOfHead = target + timeEnds;

				Globals.playerManager.headAttachment.transform.Rotate(new Vector3(lookingOffset, 0, 0));

				if (debugPrefab != false)
				{
					Instantiate(debugPrefab, forwardINdirectionOfHead, transform.rotation);
				}

				Vector3 clampedTarget = new Vector3(forwardINdirectionOfHead.x, forwardINdirectionOfHead.y, forwardINdirectionOfHead.z);
				// Each axis of the move is limited to ±maxMovement. Setting a negative component
				// always clamps to the far side, so keep the values non-negative.
				Vector3 delta = clampedTarget - transform.position;

				// create a bounding box so it wont move more than maxMovement
				if (Mathf.Abs(delta.x) > maxMovement.x)
				{
					if (delta.x < 0)
					{
						clampedTarget.x = (transform.position.x - maxMovement.x);
					}
					else
					{
						clampedTarget.x = (transform.position.x + maxMovement.x);
					}
				}

				if (Mathf.Abs(delta.y) > maxMovement.y)
				{
					if (delta.y < 0)
					{
						clampedTarget.y = (transform.position.y - maxMovement.y);
					}
					else
					{
						clampedTarget.y = (transform.position.y + maxMovement.y);
					}
				}

				if (Mathf.Abs(delta.z) > maxMovement.z)
				{
					if (delta.z < 0)
					{
						clampedTarget.z = (transform.position.z - maxMovement.z);
					}
					else
					{
						clampedTarget.z = (transform.position.z + maxMovement.z);
					}
				}


				// If the player is farther than MAX_MOVE_DISTANCE, the bubble stays at its
				// original local position.
				if (dist > MAX_MOVE_DISTANCE)
				{
					isMoving = false;
				}
				else
				{
					isMoving = true;
					movingTarget = clampedTarget;
					transform.position = movingTarget;
				}

			}
		}

		/// <summary>
		/// Lerp the speech bubble to the object that is larger.
		/// </summary>
		public void MoveToFit()
		{
			if (isMoving)
			{
				// A factor of 1.0 snaps straight to the target each frame rather than easing.
				transform.position = Vector3.Lerp(transform.position, movingTarget, 1.0f);
			}
		}

		/// <summary>
		/// Enable or disable the text background.
		/// </summary>
		/// <param name="flag">If set to <c>true</c> flag.</param>
		protected void RenderBubbleImages(bool flag)
		{
			if (textBubbleImages != null)
			{
				foreach (UnityEngine.UI.Image image in textBubbleImages)
				{
					// Restyles the images from StyleManager on every call, so style changes apply
					// the next time the bubble is shown or hidden.
					image.enabled = flag;
				
					// Set the colors according to the style guide
					if (Globals.styleManager != null)
					{
						image.color = Globals.styleManager.textBackgroundColor;
						UnityEngine.UI.Outline outline = image.GetComponent<UnityEngine.UI.Outline>();
						if (outline != null)
						{
							// The negative y value gives the outline an offset down and to the
							// right of the box.
							outline.effectDistance = new Vector2(Globals.styleManager.boxOutlineThickness, -Globals.styleManager.boxOutlineThickness);
							outline.effectColor = Globals.styleManager.boxOutlineColor;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets if the speech bubble is playing interaction animation, called by conversationalist class to control the fade animation 
		/// </summary>
		/// <param name="flag">If set to <c>true</c> flag.</param>
		public void SetInteracting(bool flag)
		{
			// Ignored while the bubble is open, so the fit behaviour can only change between
			// speeches.
			if (!isOpen)
			{
				shrinkToFit = flag;
				moveToFit = flag;
			}
		}

		public float GetLineDuration(SpeechLine line)
		{
			// An explicit positive duration overrides both the voice length and the text length.
			if (line.duration > 0.0f)
				return line.duration;
			if (line.voice != null)
				return line.voice.length + AccessibilitySettingsMenu.readSpeed * (additionalTimePer100Chars * ((float)(line.text != null ? line.text.Length : 0) / 100.0f));
			else
				return AccessibilitySettingsMenu.readSpeed * ((timeToDisplay) + additionalTimePer100Chars * ((float)(line.text != null ? line.text.Length : 0) / 100.0f));
			
		}
	}
}
