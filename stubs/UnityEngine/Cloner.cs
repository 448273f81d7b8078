// Stand-in for Unity's Instantiate: a deep copy of the hierarchy in which references to objects
// inside the original point at the copy's own, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static T Instantiate<T>(T pOriginal, Vector3? pPosition, Quaternion? pRotation, Transform pParent, Action<GameObject> pBeforeAwake = null) where T : Object
        {
            if (Object.IsNull(pOriginal)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject vSource = pOriginal as GameObject ?? ((Component)(Object)pOriginal).gameObject;
            Dictionary<Object, Object> vMap = new Dictionary<Object, Object>();
            GameObject vCopy = CopyObject(vSource, vMap);
            foreach (KeyValuePair<Object, Object> vPair in vMap)
            {
                if (vPair.Key is Component vComponent && !(vComponent is Transform)) CopyFields(vComponent, (Component)vPair.Value, vMap);
            }
            vCopy.name = vSource.name + "(Clone)";
            if (pParent != null) vCopy.transform.SetParent(pParent, false);
            if (pPosition.HasValue) vCopy.transform.position = pPosition.Value;
            if (pRotation.HasValue) vCopy.transform.rotation = pRotation.Value;
            pBeforeAwake?.Invoke(vCopy);
            Engine.ActivateNow(vCopy);
            return (T)vMap[pOriginal];
        }

        private static GameObject CopyObject(GameObject pSource, Dictionary<Object, Object> pMap)
        {
            GameObject vCopy = new GameObject(pSource.name, pSource.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            vCopy._activeSelf = pSource._activeSelf;
            vCopy.tag = pSource.tag;
            vCopy.layer = pSource.layer;
            pMap[pSource] = vCopy;
            pMap[pSource.transform] = vCopy.transform;
            vCopy.transform.CopyLocal(pSource.transform);
            foreach (Component vComponent in pSource._components)
            {
                if (vComponent is Transform || vComponent._destroyed) continue;
                Component vNew = (Component)Activator.CreateInstance(vComponent.GetType(), true);
                vNew.gameObject = vCopy;
                vCopy._components.Add(vNew);
                pMap[vComponent] = vNew;
            }
            foreach (Transform vChild in pSource.transform)
            {
                GameObject vChildCopy = CopyObject(vChild.gameObject, pMap);
                vChildCopy.transform.SetParent(vCopy.transform, false);
            }
            // Registered only now, so that Engine.Added does not wake a half-copied object.
            foreach (Component vComponent in vCopy._components)
            {
                if (vComponent is MonoBehaviour vBehaviour) Engine.Added(vBehaviour);
            }
            return vCopy;
        }

        /// <summary>Public fields and [SerializeField] ones are copied, as Unity serializes them.</summary>
        private static void CopyFields(Component pSource, Component pTarget, Dictionary<Object, Object> pMap)
        {
            for (Type vType = pSource.GetType(); vType != typeof(Object); vType = vType.BaseType)
            {
                foreach (FieldInfo vField in vType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!vField.IsPublic && vField.GetCustomAttribute<SerializeField>() == null) continue;
                    if (vField.IsNotSerialized || vField.IsInitOnly) continue;
                    vField.SetValue(pTarget, CopyValue(vField.GetValue(pSource), pMap));
                }
            }
        }

        private static object CopyValue(object pValue, Dictionary<Object, Object> pMap)
        {
            switch (pValue)
            {
                case Object vObject:
                    return pMap.TryGetValue(vObject, out Object vMapped) ? vMapped : vObject;
                case Array vArray:
                    Array vNewArray = (Array)vArray.Clone();
                    for (int i = 0; i < vNewArray.Length; i++) vNewArray.SetValue(CopyValue(vArray.GetValue(i), pMap), i);
                    return vNewArray;
                case IList vList when pValue.GetType().IsGenericType:
                    IList vNewList = (IList)Activator.CreateInstance(pValue.GetType());
                    foreach (object vItem in vList) vNewList.Add(CopyValue(vItem, pMap));
                    return vNewList;
                case UnityEventBase vEvent:
                    return vEvent.Copy();
                default:
                    return pValue;
            }
        }
    }
}
