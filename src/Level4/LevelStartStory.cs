/*
 * Plays the level 4 opening story one dialogue entry at a time, taking each entry and its speech
 * direction from the front of _datas and _direction. Each entry shows the armature that owns its
 * animation, plays its sound effects and its voice with subtitle, and waits for the voice length
 * plus 0.5 s. Entries that name an interaction end by showing a tap target and hand tip, and the
 * tap plays the next entry. ReadData links each interaction name to a scene object, building a
 * hidden trigger with SpriteTouch when none is found.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bone2D;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Level4
{
	public class LevelStartStory : LevelStoryBase
	{
		[HideInInspector]
		public Armature mainArmature;
		List<Armature> _armatures = new List<Armature>();

		/// <summary>
		/// Keyed by interaction name; two entries sharing a name make Dictionary.Add throw.
		/// </summary>
		Dictionary<string, GameObject> _interactionGo = new Dictionary<string, GameObject>();
		/// <summary>
		/// Scale each armature had when first seen, needed because hidden armatures are set to zero
		/// scale.
		/// </summary>
		Dictionary<string, Vector3> _armaturesScale = new Dictionary<string, Vector3>();

		private void Awake()
		{
			mainArmature = transform.GetComponentInChildren<Armature>();

			_armatures = transform.GetComponentsInChildren<Armature>().ToList();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void ReadData()
		{
			base.ReadData();
			foreach (var temp in _datas)
			{
				if (temp.interaction != string.Empty)
				{
					GameObject go = GameObject.Find(temp.interaction);

					if (go == null)
					{
						Debug.LogError("缺少交互对象: " + temp.interaction);
						Debug.LogError("已经创建好，编辑器状态下复制保存即可！ ");

						// The created object is registered and wired like a found one.
						GameObject newGO = new GameObject();
						newGO.transform.SetParent(transform);
						newGO.name = temp.interaction;
						newGO.transform.localScale = Vector3.one;
						CircleCollider2D collider = newGO.AddComponent<CircleCollider2D>();
						collider.isTrigger = true;
						SpriteTouch touch = newGO.AddComponent<SpriteTouch>();
						touch.layerMask = 1;
						_interactionGo.Add(temp.interaction, newGO);
						// Kept hidden until its entry's animation finishes.
						newGO.SetActive(false);
						touch.onClick.AddListener(() => { OnInteraction(touch); });
					}
					else
					{
						_interactionGo.Add(temp.interaction, go.gameObject);
						go.SetActive(false);
						SpriteTouch touch = go.GetComponent<SpriteTouch>();
						if (touch != null)
						{
							touch.onClick.AddListener(() =>
							{
								OnInteraction(touch);
							});
						}
					}
				}
			}

			Debug.Log("Data Readed!");
		}

		void OnInteraction(SpriteTouch touch)
		{
			AudioManager.Instance.PlaySoundEffect("UI/button");

			// Listeners are removed and the object hidden so that one tap advances the dialogue
			// only once.
			touch.onClick.RemoveAllListeners();
			touch.gameObject.SetActive(false);

			LevelPageManager.Instance.uiController.HideHandClickTip();

			StartCoroutine(StartDialogue());
		}

		public override void StartStory()
		{
			base.StartStory();

			StartCoroutine(DelayCall(0.2f, StartAnimation));
		}

		void StartAnimation()
		{
			ShowArmature();
		}

		void ShowArmature()
		{
			StartCoroutine(StartDialogue());
		}

		protected override IEnumerator StartDialogue()
		{
			if (_datas.Count == 0)
			{
				SkipAll();
			}

			yield return new WaitForSeconds(.3f);

			SoundTimeLinePlayer.TimeLineData data = _datas[0];
			_datas.RemoveAt(0);
			// Left maps to false and anything else to true. _direction is consumed in step with
			// _datas, so both lists must stay the same length.
			bool dir = _direction[0] != Direction.Left;
			_direction.RemoveAt(0);

			CheckRoleAnimation(data);

			foreach (var temp in data.soundEffects)
			{
				AudioHelper.Instance.PlaySoundEffect(temp.path,1f, temp.delay);
			}

			// Stays 0 when there is no subtitled voice, so the coroutine then waits only 0.5 s; a
			// voice without text is not waited for.
			float time = 0;
			if (data.filePath != string.Empty)
			{
				if (data.text == string.Empty)
				{
					AudioHelper.Instance.PlaySoundEffect(data.filePath, 1f, data.delay);
				}
				else
				{
					if (data.delay > 0)
					{
						yield return new WaitForSeconds(data.delay);
					}

					// The returned duration sets the wait below. When the line ends, entries
					// without an interaction advance the bottom text, and the others hide it until
					// the tap.
					time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
					{
						if (data.interaction == string.Empty)
						{
							bottomText.ShowNext();
							Debug.Log("ShowNext");
						}
						else
						{
							bottomText.HideText();
							Debug.Log("HideText");
						}
					});
				}
			}

			yield return new WaitForSeconds(time + 0.5f);
		}

		private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
		{
			int currentDataIndex = _totalDialogueCount - _datas.Count;

			// Armatures are hidden by zeroing their scale rather than by deactivating them. For
			// anims [idle, talk] and animation talk, idle sets the scale to zero, then talk
			// restores the stored scale, plays and breaks; an armature lacking the animation ends
			// at zero scale.
			foreach (Armature arm in _armatures)
			{
				foreach (var animation in arm.anims)
				{
					if (!_armaturesScale.ContainsKey(arm.name))
					{
						_armaturesScale.Add(arm.name, arm.transform.localScale);
					}
					if (animation == data.animation)
					{
						arm.gameObject.SetActive(true);

						arm.transform.localScale = _armaturesScale[arm.name]; //原本的scale会被修改，所以重设一次

						arm.PlayAnimation(data.animation, () =>
						{
							if (data.endAnimation != string.Empty)
							{
								arm.PlayAnimation(data.endAnimation);
							}
							if (data.interaction != string.Empty)
							{
								var go = _interactionGo[data.interaction];
								// The activeSelf check keeps the hand tip from being shown again
								// for an object that is already visible.
								if (!go.activeSelf)
								{
									go.SetActive(true);

									LevelPageManager.Instance.uiController.ShowHandClickTip(go.transform.position);
								}
							}
						});
						break;
					}
					else
					{
						arm.transform.localScale = Vector3.zero;
					}
				}
			}

			string role = data.role;
			if (role != string.Empty)
			{
				// The role must be a key in headIconSprites, or the indexer throws.
				bottomText.headIcon.sprite = headIconSprites[role];
			}
		}

		#region MyRegion

		public override void Skip()
		{
			base.Skip();
		}

		public override void SkipAll()
		{
			base.SkipAll();
		}

		protected override void OnStoryFinish()
		{
			LevelPageManager.Instance.uiController.HideHandClickTip();

			base.OnStoryFinish();

			Destroy(gameObject);
		}

		#endregion
	}
}
