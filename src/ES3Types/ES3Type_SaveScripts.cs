/*
 * Declares two preserved Easy Save type classes. They pair SaveGameObjectState with GameObject and
 * SaveParticleSystemState with ParticleSystem through the generic ES3UserType_SaveUnityObjectState
 * base and add no members of their own.
 */
#pragma warning disable
using UnityEngine;
using UnityEngine.Scripting;
using Simplicity.SaveSystem;

namespace ES3Types
{
    [UnityEngine.Scripting.PreserveAttribute]
    public class ES3Type_SaveGameObjectsState : ES3UserType_SaveUnityObjectState<SaveGameObjectState, GameObject>
    {
        public ES3Type_SaveGameObjectsState() : base() {}
    }

    [UnityEngine.Scripting.PreserveAttribute]
    public class ES3Type_SaveParticleSystemsState : ES3UserType_SaveUnityObjectState<SaveParticleSystemState, ParticleSystem>
    {
        public ES3Type_SaveParticleSystemsState() : base() {}
    }
}
