/*
 * Switches X-ray highlighting on an actor's visible items. UpdateXRayVisibility turns it off when
 * the actor dies or the camera leaves the top-down view. While the camera is top-down and not
 * blending, it enables X-ray whenever level geometry blocks the ray from the actor to the camera.
 * The last seen alive, camera and obscured states are kept, so highlighting only changes on a
 * transition.
 */
using Base.Cameras;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	public class XRayComponent : DefineableBehavior, IActorLifecycleListener
	{
		public XRayComponentDef XRayDef { get => this.Def<XRayComponentDef>(); }

		public TacticalActor Actor;
		
		private bool _envObscured = false;
		private bool _topCamera = true;
		private bool _alive = true;

		public virtual void OnActorInitialized(ActorComponent actor)
		{
			Actor = (TacticalActor)actor;
		}

		public virtual void OnActorEnteredPlay(ActorComponent actor)
		{
		}

		public virtual void OnActorExitedPlay(ActorComponent actor)
		{
		}

		private void UpdateXRayVisibility()
		{
			bool alive = Actor.IsAlive;

			// Highlighting is turned off once, on the transition from alive to dead.
			if(alive != _alive && !alive) {
				EnableXRay(false);
			}

			_alive = alive;

			if(!alive) {
				return;
			}

			bool topCamera = Actor.CameraDirector.Manager.CurrentBehavior is PlanarScrollCamera && !Actor.CameraDirector.Manager.CinemachineBrain.IsBlending;

			
			bool camSwitch = topCamera != _topCamera;
			
			if(!topCamera && camSwitch){
				EnableXRay(false);
				_envObscured = false;
			} 
			_topCamera = topCamera;
			if(!topCamera) {
				return;
			}

			// The ray starts 70% of the way from the actor's origin up to its aim point, e.g.
			// origin y 0 and aim y 1.5 give y 1.05.
			var src = transform.position + new Vector3(0 , (Actor.GetAimPoint().position.y - transform.position.y) * 0.7f , 0);
			var dir = Actor.TacticalLevel.View.CameraDirector.Camera.transform.position - src;
			var len = (src - Actor.TacticalLevel.View.CameraDirector.Camera.transform.position).magnitude;
			// Every layer except characters counts, so only the environment can trigger X-ray.
			bool envObscured = Physics.Raycast(src , dir / len , len , ~UnityLayers.Characters);

			if(_envObscured != envObscured) {
				EnableXRay(envObscured);
			}

			_envObscured = envObscured;
		}

		private void EnableXRay(bool enable)
		{
			foreach(var part in Actor.AddonsManager.RootAddon) {
				if(part is Item item && item.IsVisible) {
					item.HighlightController.EnableXRay(enable);
				}
			}
		}
	}
}
