/*
 * Holds the view-independent state of a part in the articulation: its home transform, name, size,
 * colour, visibility, lock and model path. It also offers the two initialization paths, one for
 * new parts and one for restored parts. The setters for Name, Size and Color refresh the attached
 * PartView when one exists, so these values can be set before a view is attached. Subclasses
 * assign partView in their AttachView override before calling the base, which then configures the
 * view. DeepCopyFieldsOntoPart copies these fields onto a duplicate and builds a numbered copy
 * name when renaming.
 */
using BotTangoSerial;
using Newtonsoft.Json;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    public class Part : ISelectable
    {
        /// <summary>
        /// Copied by reference onto duplicates in DeepCopyFieldsOntoPart.
        /// </summary>
        public Pivot pivot;
        public Vector3 customPivot;


        private Quaternion _homeLocalRotation;
        public Quaternion HomeLocalRotation { get => _homeLocalRotation; set { _homeLocalRotation = value; } }

        private Vector3 _homeLocalPosition;
        public Vector3 HomeLocalPosition { get => _homeLocalPosition; set { _homeLocalPosition = value;} }

        private string _name = string.Empty;
        public string Name { get => _name; 
            set 
            { 
                _name = value;
                if (partView != null)
                    partView.UpdateName();
            }
        }

        protected bool _visible = true;
        public virtual bool Visible { get => _visible; 
            set 
            { 
                _visible = value;
            }
        }

        protected Vector3 _size = Vector3.one;
        public Vector3 Size       { get  => _size;
            set
            {
                //never allow negative scale values
                if (value.x < 0)
                    value.x = Mathf.Abs(value.x);
                if (value.y < 0)
                    value.y = Mathf.Abs(value.y);
                if (value.z < 0)
                    value.z = Mathf.Abs(value.z);
                

                _size = value;
                if (partView != null)
                    partView.UpdateViewSize();
            }
        }

        private Color _color;
        public Color Color { get => _color;
            set
            {
                _color = value;
                if (partView != null)
                    partView.UpdateColor();
            }
        }

        private ModelInternalPath _modelInternalPath;
        public ModelInternalPath ModelInternalPath { get => _modelInternalPath; set { _modelInternalPath = value; } }

        protected bool _locked = false;
        public virtual bool Locked { get => _locked; set { _locked = value; } }

        [JsonIgnore]
        public PartView partView { get; protected set; }

        /// <summary>
        /// Set only by the two Init methods; subclasses check it, for example to skip clamping
        /// while fields are being filled in.
        /// </summary>
        [JsonIgnore]
        protected bool initialized;

        //ititalizes and intends to register part with depot
        public virtual void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
        {
            HomeLocalRotation = startingHomeLocalRot;
            HomeLocalPosition = startingHomeLocalPos;
            // Only newly created parts register with the depot; restored parts just set the flag.
            PartDepot.Instance.Register(this);
            initialized = true;
        }

        public virtual void InitAsRestored()
        {
            initialized = true;
        }

        public virtual void OnProjectLoaded()
        {
        }

        public virtual void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
        {
            // Relies on the subclass having assigned partView before this base call.
            partView.Configure(arguments);
        }

        public void SetHomeLocalPosition(Vector3 position, bool updateViewToHome = true)
        {
            HomeLocalPosition = position;
            // A null view is allowed; only the stored home changes in that case.
            if (partView != null && updateViewToHome)
                partView.ResetViewTransformToHomeTransform();
        }

        public void SetHomeLocalRotation(Quaternion rotation, bool updateViewToHome = true)
        {
            HomeLocalRotation = rotation;
            if (partView != null && updateViewToHome)
                partView.ResetViewTransformToHomeTransform();
        }


        public Part GetParent()
        {
            return PartDepot.Instance.GetPartParent(this);
        }

        public int GetSiblingIndex()
        {
            // Reads the sibling order from the view's transform, so it needs an attached view.
            return partView.transform.GetSiblingIndex();
        }

        public virtual Part CreateDuplicate()
        {
            // The base returns null; subclasses return a fresh instance of their own type, ready
            // to receive DeepCopyFieldsOntoPart.
            return null;
        }

        public virtual bool CanBeParent()
        {
            return true;
        }

        public virtual void DeepCopyFieldsOntoPart(Part clone, bool rename)
        {
            if(rename)
            {
                char[] trimEndChars = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
                // Trailing digits are removed to find a "Copy" suffix: "Arm" gives "Arm Copy",
                // "Arm Copy" gives "Arm Copy2" (the empty suffix fails to parse), and "Arm Copy2"
                // gives "Arm Copy3".
                string trimmedName = Name.TrimEnd(trimEndChars);
                if (trimmedName.EndsWith("Copy")) 
                {
                    int index = trimmedName.LastIndexOf("Copy") + 4;
                    // The substring is taken from the untrimmed name, so it holds exactly the
                    // digits after "Copy".
                    string subStr = Name.Substring(index);
                    int value = 0;
                    if (int.TryParse(subStr, out value))
                    {
                        value++;
                        clone.Name = trimmedName + value;
                    }
                    else
                    {
                        clone.Name = Name + "2";
                    }
                }
                else
                {
                    clone.Name = Name + " Copy";
                }

                                
            }
            else
            {
                clone.Name = Name;
            }

            // These go through the clone's setters, so a clone that already has a view refreshes
            // it.
            clone.Color = Color;
            clone.pivot = pivot;
            clone.HomeLocalPosition = HomeLocalPosition;
            clone.HomeLocalRotation = HomeLocalRotation;
            clone.Size = Size;
            clone.Visible = Visible;
            clone.ModelInternalPath = this.ModelInternalPath;
            clone.Locked = Locked;
        }
    }
}
