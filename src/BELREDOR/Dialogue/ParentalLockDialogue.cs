/*
 * Gates protected actions behind an arithmetic question. Show draws a fresh equation from
 * ChildLockServices and wires the number buttons to append their names to the answer; SureBtnClick
 * compares the parsed answer with ChildLockServices.Calculation and, on a match, runs the action
 * chosen by operType and closes. A wrong answer shows a message and draws a new equation.
 */
using BELREDOR.Misc;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Dialogue
{
    public class ParentalLockDialogue : Dialogue
    {
        [SerializeField]
        private Text equation;
        [SerializeField]
        private Text answer;
        [SerializeField]
        private Button[] numberBtn;
        private int factor1;
        private int factor2;
        private Operator oper;
        /// <summary>
        /// Set by the opener before Show: OverLookDialogue sets OverLook, while ChangeUI applies or
        /// removes the time lock from the system settings screen.
        /// </summary>
        public LockOperType operType;

        public override void Show()
        {
            base.Show();
            (transform as RectTransform).SetAnchor(0, 0, 0, 0);
            ShowEquation();
        }

        private void ShowEquation()
        {
            answer.text = string.Empty;
            factor1 = ChildLockServices.GetFactor(20);
            factor2 = ChildLockServices.GetFactor(10);
            oper = ChildLockServices.GetOperator();
            equation.text = ChildLockServices.Equation(factor1, factor2, oper);
            foreach (Button item in numberBtn)
            {
                // ShowEquation runs on every Show and after every wrong answer, so old listeners
                // are removed first; otherwise one tap would append several digits. Input stops at
                // three characters.
                item.onClick.RemoveAllListeners();
                item.onClick.AddListener(() => {
                    if (answer.text.Length<3)
                    {
                        answer.text += item.name;
                    }
                });
            }
        }

        public void DeleteBtnClick()
        {
            if (!string.IsNullOrEmpty(answer.text))
            {
                // Removes only the last entered character.
                answer.text = answer.text.Remove(answer.text.Length - 1);
            }
        }

        public void SureBtnClick()
        {
            if (!string.IsNullOrEmpty(answer.text))
            {
                int ans = int.Parse(answer.text);
                if (ChildLockServices.Calculation(factor1, factor2, oper) == ans)
                {
                    switch (operType)
                    {
                        case LockOperType.ChangeUI:
                            // ChangeUI toggles the lock: if it is on, it is closed and the stored
                            // old start and end times are cleared; otherwise it is applied with
                            // the two times shown in YSyetemTime.timeTexts. The settings icon is
                            // then chosen from the resulting IsTimeLock.
                            if (SystemServices.IsTimeLock)
                            {
                                SystemServices.CloseTimeLock(true);
                                Singleton<YSyetemTime>.Instance.oldStart = string.Empty;
                                Singleton<YSyetemTime>.Instance.oldEnd = string.Empty;
                            }
                            else
                            {
                                Singleton<YSyetemTime>.Instance.SetUserTime(Singleton<YSyetemTime>.Instance.timeTexts[0].text, Singleton<YSyetemTime>.Instance.timeTexts[1].text);
                            }
                            SetSystemDialogue systemDialogue = DialogueManager.Instance.GetDialogue(EnumDialogue.SetSystem) as SetSystemDialogue;
                            systemDialogue.btnIcon[1].texture= SystemServices.IsTimeLock? systemDialogue.textures[0]:systemDialogue.textures[1];
                            systemDialogue.TimeClick();
                            break;
                        case LockOperType.OverLook:
                            // OverLook always turns off the time lock and dismisses the
                            // OverLookDialogue that opened this one.
                            SystemServices.CloseTimeLock(false);
                            OverLookDialogue overLookDialogue = (OverLookDialogue)DialogueManager.Instance.GetDialogue(EnumDialogue.OverLook);
                            overLookDialogue.Close();
                            break;
                    }
                   
                    Close();
                }
                else
                {
                    DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                    DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, -1, "输入错误，请重试");
                    // A wrong answer also replaces the equation, so the same question cannot
                    // simply be retried.
                    answer.text = string.Empty;
                    ShowEquation();
                }
            }else
            {
                DialogueManager.Instance.OpenDialogue(EnumDialogue.UserRecommend);
                DialogueManager.Instance.ShowDetail(EnumDialogue.UserRecommend, -1, "请点击输入答案");
            }

        }
    }
}
