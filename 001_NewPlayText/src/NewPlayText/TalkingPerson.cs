/*
 * Asset describing a speaker: DialogState picks Name_enUS or Name_zhCN by language and hides names
 * when IsShowName is false, and PlayText looks up an expression sprite by matching
 * ExpressionData.Name.
 */
using DG.Tweening;
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;

//情绪为 TalkingPerson 的Child

namespace NewPlayText
{
    [CreateAssetMenu]
    public class TalkingPerson : ScriptableObject
    {
        public EventReference Voice;

        public string Name = string.Empty;

        public string Name_zhCN = string.Empty;

        public string Name_enUS = string.Empty;

        public bool IsShowName = true;

        public List<ExpressionData> expressions = new List<ExpressionData>();

    }

    [Serializable]
    public class ExpressionData
    {
        public string Name;
        public Sprite avatarSprite;
    }
}
