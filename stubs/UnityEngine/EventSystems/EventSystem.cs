// Stand-in for UnityEngine.EventSystems.EventSystem, BaseRaycaster and BaseInputModule. The
// current EventSystem runs its input module each Update; RaycastAll asks every enabled raycaster
// and orders the hits front-most first (higher canvas sorting order, then later in draw order).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField] private int m_DragThreshold = 10;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        /// <summary>The first enabled EventSystem; setting one moves it to the front.</summary>
        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set
            {
                if (s_Systems.Remove(value))
                {
                    s_Systems.Insert(0, value);
                }
            }
        }

        public int pixelDragThreshold
        {
            get => m_DragThreshold;
            set => m_DragThreshold = value;
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public bool alreadySelecting => m_SelectionGuard;

        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                {
                    if (m.IsActive())
                    {
                        return m;
                    }
                }
                return null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current == this)
            {
                // Only Process is called, on the first active module found on each call. Unity's
                // EventSystem also updates every module each frame and switches between modules
                // with ShouldActivateModule and ActivateModule, which this stub leaves out.
                currentInputModule?.Process();
            }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
            {
                return;
            }
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster r in BaseRaycaster.s_Raycasters.ToArray())
            {
                if (r.IsActive())
                {
                    r.Raycast(eventData, raycastResults);
                }
            }
            if (raycastResults.Count > 1)
            {
                var order = new Dictionary<GameObject, int>();
                foreach (GameObject root in GameObject.SceneRoots())
                {
                    Number(root.transform, order);
                }
                // Hits are ordered only by sortingOrder, then by depth-first position in the
                // scene, with later objects first. Unity's raycast comparer also weighs the
                // raycaster's camera depth, sort and render priorities, sorting layer, graphic
                // depth and distance.
                raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder
                    ? b.sortingOrder.CompareTo(a.sortingOrder)
                    : order[b.gameObject].CompareTo(order[a.gameObject]));
            }
        }

        private static void Number(Transform t, Dictionary<GameObject, int> order)
        {
            order[t.gameObject] = order.Count;
            foreach (Transform child in t)
            {
                Number(child, order);
            }
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();
    }
}
