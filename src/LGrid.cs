/*
 * Lays out a RectTransform's active children as a grid of CellX by CellY cells separated by the
 * padding, filling rows of ConstraintCount cells for Vertical or columns of ConstraintCount cells
 * for Horizontal, then tweens its own size to fit. Init must run first, since it sets the step
 * sizes and a top-left pivot. Each child's first row and column are kept in itemPos; HideOther
 * uses them to keep one row visible, and ShowAll restores the first order. For example, Vertical
 * with four per row and ten children gives 3 rows, and child 6 lands at row 1, column 2.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public enum ArrangeType
{
    Vertical,
    Horizontal

}
public class LGrid : MonoBehaviour
{
    public ArrangeType arrangeType;
    //X轴的间距
    private int x = 100;
    //Y轴的间距
    private int y = 100;
    private int rows = 1;
    private int cols = 1;

    private RectTransform mRTrans;
    private List<Transform> mChild = new List<Transform>();
    /// <summary>
    /// Maps each child to (row, column) from its first layout; entries are never removed.
    /// </summary>
    private Dictionary<GameObject, Vector2> itemPos = new Dictionary<GameObject, Vector2>();
    //x轴的填充
    public int PaddingX = 10;
    //Y轴方向的填充
    public int PaddingY = 10;

    public int CellX = 100;
    public int CellY = 100;
    public int ConstraintCount = 4;


    public void Init()
    {

       x =  CellX   + PaddingX;
       y =  CellY +PaddingY;
        mRTrans = transform as RectTransform;
        // Top-left pivot, so cells grow right and down from the corner.
        mRTrans.pivot = new Vector2(0, 1);


        ResetPosition();



    }

    //重置Grid布局
    private void ResetPosition()
    {
        // Inactive children are left out and leave no gap.
        mChild.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeInHierarchy)
            {
                mChild.Add(transform.GetChild(i));
            }
        }
        ResetChildPosition();
        UpdateRectsize();
    }

    //重置子物体的位置
    private void ResetChildPosition()
    {
        //获取父物体的中心点
        Vector2 mPanelPos = new Vector2(x / 2f, -y / 2f);
        // The first cell centre is half a step in from the corner: (55, -55) with 100-unit cells
        // and padding 10, so child 6 sits at (55 + 2 * 110, -55 - 110) = (275, -165).
        int i;
        int mChildCount = mChild.Count;
        //Item在垂直方向排列的时候，获取Item行、列的数量
        if (arrangeType == ArrangeType.Horizontal)
        {
            rows = ConstraintCount;
            cols = (int)Mathf.Ceil((float)mChildCount / rows);
        }
        else if (arrangeType == ArrangeType.Vertical)
        {
            cols = ConstraintCount;
            rows = (int)Mathf.Ceil((float)mChildCount / cols);
        }

        //循环遍历子物体
        for (i = 0; i < mChildCount; i++)
        {
            Transform mChlid = mChild[i];
            RectTransform mChlidRect = mChlid as RectTransform;
            mChlidRect.sizeDelta = new Vector2(CellX, CellY);
            int row = 0;
            int col = 0;
            if (arrangeType == ArrangeType.Vertical)
            {
                row = i / cols;
                col = i % cols;
            }
            //Item在垂直方向的坐标转换，将水平排列的坐标转换为垂直的排列方式
            else if (arrangeType == ArrangeType.Horizontal)
            {
                row = i % rows;
                col = i / rows;
            }
            //Item根据目标点排列
            mChlid.localPosition = new Vector2(mPanelPos.x + col * x, mPanelPos.y - row * y);

            // Only the first layout is recorded, so later passes with hidden items keep the first
            // positions for ShowAll.
            if (!itemPos.ContainsKey(mChlid.gameObject))
            {
                itemPos.Add(mChlid.gameObject, new Vector2(row, col));
                mChlid.gameObject.name = row + ":" + col;
            }

        }

    }
    private void UpdateRectsize()
    {
        Vector3 oldPos = transform.position;
        // With ten children in four columns the size becomes 440 by 330 over 0.1 seconds; the
        // completion handler puts the grid back where it was.
        mRTrans.DOSizeDelta(new Vector2(cols * x, rows * y), 0.1f).OnComplete(() =>
        {
            transform.position = oldPos;
        });

    }

    IEnumerator UpdateRectsize(Vector2 pos)
    {

        yield return new WaitForEndOfFrame();
        if (arrangeType == ArrangeType.Horizontal)
        {
            mRTrans.sizeDelta = new Vector2(PaddingX + CellX, ConstraintCount * (CellY + PaddingY));
        }
        else
        {
            mRTrans.sizeDelta = new Vector2(ConstraintCount * (CellX + PaddingX), PaddingY + CellY);
        }

    }
    public void HideOther(GameObject item)
    {
        if (itemPos.ContainsKey(item))
        {
            Vector3 result = itemPos[item];

            foreach (var itempos in itemPos)
            {
                // Value.x is the recorded row, so only items in the given item's row stay active.
                if (itempos.Value.x != result.x)
                {
                    itempos.Key.gameObject.SetActive(false);
                }
            }
            ResetPosition();
        }

    }
    public void ShowAll()
    {

        foreach (var itempos in itemPos)
        {
            itempos.Key.gameObject.SetActive(true);
            // Puts each item back at its first index: row * ConstraintCount + col for Vertical,
            // col * ConstraintCount + row for Horizontal.
            int index = arrangeType == ArrangeType.Vertical ? (int)(itempos.Value.x * ConstraintCount + (itempos.Value.y)) : (int)(itempos.Value.y * ConstraintCount + itempos.Value.x);
            itempos.Key.transform.SetSiblingIndex(index);
        }
        ResetPosition();
    }


}
