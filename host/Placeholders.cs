using Object = UnityEngine.Object;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

// Gives every still-null serialized reference of the scene's game components a blank placeholder,
// the way the missing scene would hold some object there: a new GameObject with that component
// (under one "Placeholders" object), or a blank Sprite/AudioClip/Material. Arrays and lists come
// out non-null, as Unity's serializer leaves them.
public static class Placeholders
{
    static Transform _root;

    public static void Fill(Transform canvas)
    {
        _root = new GameObject("Placeholders", typeof(RectTransform)).transform;
        _root.SetParent(canvas, false);
        foreach (MonoBehaviour mb in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include))
        {
            if (mb.GetType().Assembly != typeof(GameManager).Assembly) continue;
            FillObject(mb, mb.GetType(), 0);
        }
    }

    static void FillObject(object target, Type type, int depth)
    {
        for (Type t = type; t != null && t.Assembly == typeof(GameManager).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsNotSerialized) continue;
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                object value = f.GetValue(target);
                object filled = FillValue(value, f.FieldType, f.Name, depth);
                if (!ReferenceEquals(filled, value)) f.SetValue(target, filled);
            }
        }
    }

    static object FillValue(object value, Type type, string name, int depth)
    {
        if (type == typeof(string)) return value ?? "";
        if (type.IsArray)
        {
            var arr = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
            for (int i = 0; i < arr.Length; i++) arr.SetValue(FillValue(arr.GetValue(i), type.GetElementType(), name + i, depth), i);
            return arr;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)(value ?? Activator.CreateInstance(type));
            Type el = type.GetGenericArguments()[0];
            for (int i = 0; i < list.Count; i++) list[i] = FillValue(list[i], el, name + i, depth);
            return list;
        }
        if (typeof(Object).IsAssignableFrom(type))
        {
            if (value is Object o && o) return value;
            return Blank(type, name) ?? value;
        }
        if (typeof(UnityEventBase).IsAssignableFrom(type)) return value ?? Activator.CreateInstance(type);
        if (type.IsClass && type.IsSerializable && type.Assembly == typeof(GameManager).Assembly && depth < 3)
        {
            value ??= Activator.CreateInstance(type);
            FillObject(value, type, depth + 1);
            return value;
        }
        return value;
    }

    // A blank object of the asked type, or null for the game's own components and data assets,
    // which the scene sets itself.
    public static Object Blank(Type type, string name)
    {
        if (type == typeof(Sprite)) return Sprite.CreateBlank(name, 100, 100);
        if (type == typeof(AudioClip)) return AudioClip.CreateBlank(name);
        if (type == typeof(Material)) return new Material(Shader.Find(name)) { name = name };
        if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = name };
        if (type == typeof(TMP_FontAsset)) return new TMP_FontAsset { name = name };
        if (type == typeof(AudioMixer)) return new AudioMixer { name = name };
        if (type == typeof(Shader)) return Shader.Find(name);
        if (type.Assembly == typeof(GameManager).Assembly) return null;
        if (type == typeof(GameObject)) return Child(name).gameObject;
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(name);
            if (type == typeof(TMP_Text)) type = typeof(TextMeshProUGUI);
            if (type == typeof(Graphic)) type = typeof(Image);
            if (type.IsAbstract) return null;
            return Child(name).gameObject.AddComponent(type);
        }
        return null;
    }

    static Transform Child(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(_root, false);
        return go.transform;
    }
}
