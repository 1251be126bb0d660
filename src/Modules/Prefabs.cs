using System;
using System.Collections.Generic;
using BernieMod.Modules.Characters;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BernieMod.Modules
{
	internal static class Prefabs
	{
		/// <summary>
		/// Commando's body cloned under the body name, with the BodyInfo values applied, the model
		/// put under its ModelLocator in place of Commando's, and the hurt box on MainHurtbox.
		/// The body is registered.
		/// </summary>
		internal static GameObject CreateBodyPrefab(GameObject modelPrefab, BodyInfo bodyInfo)
		{
			GameObject commandoBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
			GameObject newBody = PrefabAPI.InstantiateClone(commandoBody, bodyInfo.bodyName, true);

			ModelLocator modelLocator = newBody.GetComponent<ModelLocator>();
			Transform modelBase = modelLocator.modelTransform.parent;
			Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
			GameObject model = PrefabAPI.InstantiateClone(modelPrefab, modelPrefab.name, false);
			model.transform.SetParent(modelBase, false);
			modelLocator.modelTransform = model.transform;

			CharacterBody body = newBody.GetComponent<CharacterBody>();
			body.baseNameToken = bodyInfo.bodyNameToken;
			body.subtitleNameToken = bodyInfo.subtitleNameToken;
			body.portraitIcon = bodyInfo.characterPortrait;
			body.bodyColor = bodyInfo.bodyColor;
			body._defaultCrosshairPrefab = bodyInfo.crosshair;
			body.preferredPodPrefab = bodyInfo.podPrefab;

			body.baseMaxHealth = bodyInfo.maxHealth;
			body.baseRegen = bodyInfo.healthRegen;
			body.baseArmor = bodyInfo.armor;
			body.baseJumpCount = bodyInfo.jumpCount;
			body.baseMoveSpeed = bodyInfo.moveSpeed;
			body.baseJumpPower = bodyInfo.jumpPower;

			body.aimOriginTransform.localPosition = bodyInfo.aimOriginPosition;

			CameraTargetParams cameraTargetParams = newBody.GetComponent<CameraTargetParams>();
			cameraTargetParams.cameraPivotTransform.localPosition = bodyInfo.cameraPivotPosition;
			cameraTargetParams.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
			cameraTargetParams.cameraParams.data.pivotVerticalOffset = bodyInfo.cameraParamsVerticalOffset;
			cameraTargetParams.cameraParams.data.idealLocalCameraPos = new Vector3(0f, 0f, bodyInfo.cameraParamsDepth);

			SetupHurtBox(model, newBody);

			Content.AddCharacterBodyPrefab(newBody);
			return newBody;
		}

		/// <summary>The body's one hurt box, a bullseye, on the model's MainHurtbox child.</summary>
		private static void SetupHurtBox(GameObject model, GameObject bodyPrefab)
		{
			ChildLocator childLocator = model.GetComponent<ChildLocator>();
			Transform hurtBoxTransform = childLocator ? childLocator.FindChild("MainHurtbox") : null;
			if (!hurtBoxTransform)
			{
				Log.Error("no MainHurtbox child on " + model.name);
				hurtBoxTransform = model.transform;
			}
			HurtBox hurtBox = hurtBoxTransform.gameObject.AddComponent<HurtBox>();
			hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
			hurtBox.isBullseye = true;
		}

		/// <summary>
		/// The model's CharacterModel, tied to the body, with one renderer info for each custom
		/// renderer info whose child the locator finds.
		/// </summary>
		internal static CharacterModel SetupCharacterModel(GameObject bodyPrefab, CustomRendererInfo[] customInfos)
		{
			Transform model = bodyPrefab.GetComponent<ModelLocator>().modelTransform;
			CharacterModel characterModel = model.GetComponent<CharacterModel>();
			if (!characterModel) characterModel = model.gameObject.AddComponent<CharacterModel>();
			characterModel.body = bodyPrefab.GetComponent<CharacterBody>();

			ChildLocator childLocator = model.GetComponent<ChildLocator>();
			List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
			foreach (CustomRendererInfo info in customInfos)
			{
				Transform child = childLocator ? childLocator.FindChild(info.childName) : null;
				Renderer renderer = child ? child.GetComponent<Renderer>() : null;
				if (!renderer)
				{
					Log.Error("no renderer found at child " + info.childName);
					continue;
				}
				rendererInfos.Add(new CharacterModel.RendererInfo
				{
					renderer = renderer,
					defaultMaterial = Materials.ConvertDefaultShaderToHopoo(renderer.sharedMaterial),
					defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On
				});
			}
			characterModel.baseRendererInfos = rendererInfos.ToArray();
			return characterModel;
		}

		/// <summary>Removes every state machine, and the SetStateOnHurt links to them.</summary>
		internal static void ClearEntityStateMachines(GameObject bodyPrefab)
		{
			foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
			{
				Object.DestroyImmediate(machine);
			}
			SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
			if (setStateOnHurt)
			{
				setStateOnHurt.targetStateMachine = null;
				setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
			}
		}

		/// <summary>The body's main machine: hurt states (stuns) are set on it.</summary>
		internal static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
		{
			EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
			machine.customName = machineName;
			machine.mainStateType = new SerializableEntityStateType(mainStateType);
			machine.initialStateType = new SerializableEntityStateType(initialStateType);

			SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
			if (setStateOnHurt) setStateOnHurt.targetStateMachine = machine;
			return machine;
		}

		/// <summary>A machine that idles until a skill runs on it; a stun sends it back to idle.</summary>
		internal static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName)
		{
			EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
			machine.customName = machineName;
			machine.mainStateType = new SerializableEntityStateType(typeof(Idle));
			machine.initialStateType = new SerializableEntityStateType(typeof(Idle));

			SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
			if (setStateOnHurt)
			{
				EntityStateMachine[] idle = setStateOnHurt.idleStateMachine;
				Array.Resize(ref idle, idle.Length + 1);
				idle[idle.Length - 1] = machine;
				setStateOnHurt.idleStateMachine = idle;
			}
			return machine;
		}

		/// <summary>
		/// The monster master of the character named (e.g. "Commando"), cloned under masterName so
		/// that it spawns the body given. The master is registered.
		/// </summary>
		internal static GameObject CloneDopplegangerMaster(GameObject bodyPrefab, string masterName, string masterToCopy)
		{
			GameObject source = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/" + masterToCopy + "MonsterMaster");
			GameObject newMaster = PrefabAPI.InstantiateClone(source, masterName, true);
			newMaster.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;

			Content.AddMasterPrefab(newMaster);
			return newMaster;
		}
	}
}
