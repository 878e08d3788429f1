/*
 * A grouping element that holds live scene objects alongside their element models.
 */
using BELREDOR.PB;
using System.Collections.Generic;
using UnityEngine;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 组合：编辑时的临时元素，持有子元素的物体与模型，不随页保存
    /// </summary>
    public class EGroupMpdel : ElementModel
    {
        public List<LElementGamObject> Childs;
        public List<ElementModel> ChildModels;
        public Vector3 WorldPos;

        public EGroupMpdel()
        {
        }

        /// <summary>
        /// Unlike the other element constructors, this one sets no page_id and creates both child
        /// lists empty; the parameterless constructor leaves them null.
        /// </summary>
        public EGroupMpdel(int eid)
        {
            element_id = eid;
            Childs = new List<LElementGamObject>();
            ChildModels = new List<ElementModel>();
        }
    }
}
