/*
 * Pairs an element wrapper with its model so both travel together.
 */
using UnityEngine;
using BELREDOR.Net.Json;


namespace BELREDOR.PB
{
    public class LElementToModel
    {
        public LElementGamObject lElementGamObject;
        public ElementModel elementModel;
    }
}
