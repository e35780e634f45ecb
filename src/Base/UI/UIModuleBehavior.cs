using System.Reflection;
using Base.Core;
using Base.Defs;
using Base.Utils;
using Binder = Base.Utils.Binder;
using UnityEngine;
using Dbg = Base.Utils.Dbg;

namespace Base.UI
{
    /// <summary>
    /// Base for a module's scene root; shows or hides it from the layer's state ID and checks
    /// linked fields.
    /// </summary>
    public class UIModuleBehavior : MonoBehaviour, IValidated
    {
        public UIModuleDef ModuleDef;
        public Animator Animator;
        public string StateParameter;
        public int StateID { get; private set; }

        public virtual void SetStateID(int stateID, int offStateID, bool force)
        {
            // Same state without force is a no-op, so OnShow and OnHide fire only on a change.
            if (StateID == stateID && !force) return;

            StateID = stateID;
            // Without an animator, the object is switched off itself; OnHide runs while it is
            // still active and OnShow after it is turned on.
            if (Animator == null || StateParameter == "")
            {
                // if there is no animator in the UI module, set the correct visibility state on its own
                if (stateID == offStateID)
                {
                    OnHide();
                    gameObject.SetActive(false);
                }
                else
                {
                    gameObject.SetActive(true);
                    OnShow();
                }
            }
            else
            {
                // else push the state to the animator and let it handle the rest
                Animator.SetInteger(StateParameter, stateID);
                if (stateID == offStateID)
                {
                    OnHide();
                }
                else
                {
                    OnShow();
                }
            }
            
        }

        protected void Bind()
        {
            Binder.BindFields(this, null);
        }

        protected virtual void OnShow()
        {
        }

        protected virtual void OnHide()
        {
        }

        public void ValidateObject()
        {
            var t = GetType();
            // Finds public and private instance fields, including those declared on derived module
            // classes.
            var fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.GetProperty);

            // iterate through all serialized fields
            foreach (var field in fields)
            {
                // Each required field marked LinkableUIAsset and left unassigned is reported as a
                // validation error.
                if ((field.GetCustomAttribute(typeof(LinkableUIAsset)) as LinkableUIAsset)?.Required == true)
                {
                    if (field.GetValue(this) == null)
                        Dbg.Diag.ValidationError($"Unlinked asset detected! Module: {t.Name} in {this.gameObject} has unlinked asset field: {field.Name}!");
                }
            }
        }

        public virtual void OnInspectorButtonClick() { }
    }
}
