using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// One move, turn, resize or scale of an element as one step: made with the state at the
    /// start, SetTransform adds the state at the end; undo puts the start state back.
    /// </summary>
    public class SetTransformCommand : ICommand
    {
        private LElementGamObject element;
        private readonly Vector3[] start;
        private Vector3[] end;

        public SetTransformCommand(LElementGamObject element)
        {
            this.element = element;
            start = Capture(element);
            end = start;
        }

        public void SetTransform(LElementGamObject element)
        {
            this.element = element;
            end = Capture(element);
        }

        public void Execute()
        {
            Apply(end);
        }

        public void UnDo()
        {
            Apply(start);
        }

        public void Clear()
        {
        }

        private static Vector3[] Capture(LElementGamObject element)
        {
            RectTransform rect = element.element_rectTransform;
            return new Vector3[] { rect.localPosition, rect.localEulerAngles, rect.localScale, rect.sizeDelta };
        }

        private void Apply(Vector3[] state)
        {
            RectTransform rect = element.element_rectTransform;
            rect.localPosition = state[0];
            rect.localEulerAngles = state[1];
            rect.localScale = state[2];
            rect.sizeDelta = state[3];
        }
    }
}
