/*
 * Stores and retrieves PlayerData snapshots as binary files named after a save slot under
 * persistentDataPath/SaveData. SavePlayer builds a fresh PlayerData, serializes it to a .tmp file
 * and then moves that over the slot's .sav file. LoadPlayer deserializes the .sav file through
 * SaveDataBinder, which rejects any type outside an allowed set, and EraseData deletes the file.
 * All three catch exceptions and report through the Unity log instead of throwing, so callers see
 * a failure only as a null load result or not at all.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class SaveSystem
{
    /// <summary>
    /// This flag is set for the whole of SavePlayer and cleared in finally, so a save that throws
    /// does not block later saves.
    /// </summary>
    static bool isSaving = false;

    public static void SavePlayer(string slotName)
    {
        // A call that arrives while a save is running returns without saving or logging anything.
        if (isSaving) return;

        isSaving = true;

        // For example, slot "auto" is written first as SaveData/auto.sav.tmp and ends up as
        // SaveData/auto.sav.
        string fileName = slotName + ".sav";

        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "SaveData");
            string finalPath = Path.Combine(folder, fileName);
            string tempPath = finalPath + ".tmp";

            string oldWrongPath = Path.Combine(Application.persistentDataPath, "data");
            // A file named data directly under persistentDataPath is removed on every save, before
            // the SaveData folder is checked.
            if (File.Exists(oldWrongPath))
            {
                File.Delete(oldWrongPath);
                Debug.Log("Old wrong save file deleted: " + oldWrongPath);
            }

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // The snapshot is taken here, from the managers' state at the moment of the call.
            PlayerData data = new PlayerData();

            BinaryFormatter formatter = new BinaryFormatter();

            // Writing to the temp file first means a failure during Serialize leaves any existing
            // .sav untouched. FileMode.Create also truncates a .tmp left behind by an earlier
            // failed attempt.
            using (FileStream stream = new FileStream(
                tempPath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None))
            {
                formatter.Serialize(stream, data);
                stream.Flush();
            }

            // File.Move does not overwrite an existing destination, so the old save is deleted
            // first.
            if (File.Exists(finalPath))
                File.Delete(finalPath);

            File.Move(tempPath, finalPath);
            Debug.Log("SAVE OK → " + finalPath);
        }
        catch (System.Exception e)
        {
            // The error is only logged, so the caller cannot tell that the save failed.
            Debug.LogError("SAVE FAILED → " + e.Message);
        }
        finally
        {
            isSaving = false;
        }
    }



    public static PlayerData LoadPlayer(string slotName)
    {
        try
        {
            string path = Path.Combine(
                Path.Combine(Application.persistentDataPath, "SaveData"),
                slotName + ".sav"
            );

            if (!File.Exists(path))
            {
                Debug.LogWarning("No save file found.");
                return null;
            }

            // A zero-length file cannot hold a serialized PlayerData, so it is deleted and treated
            // like a missing save.
            if (new FileInfo(path).Length == 0)
            {
                Debug.LogWarning("Corrupted save file. Deleting.");
                File.Delete(path);
                return null;
            }

            using (FileStream stream = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read))
            {
                // Every type named in the stream is resolved through SaveDataBinder, which throws
                // for disallowed types, and that exception ends up in the catch below. The as cast
                // yields null if the root object is not a PlayerData.
                PlayerData data = new BinaryFormatter { Binder = new SaveDataBinder() }.Deserialize(stream) as PlayerData;

                Debug.Log("LOAD OK");
                return data;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("LOAD FAILED → " + e.Message);
            return null;
        }
    }

    public static void EraseData(string slotName)
    {
        try
        {
            string path = Path.Combine(
                Path.Combine(Application.persistentDataPath, "SaveData"),
                slotName + ".sav"
            );

            if (File.Exists(path))
            {
                File.Delete(path);
                Debug.Log("SAVE DELETED → " + path);
            }
            else
            {
                Debug.LogWarning("No save file to delete.");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("ERASE FAILED → " + e.Message);
        }
    }

    // Only lets the game's own save types, primitives and generic collections through.
    sealed class SaveDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null when the name cannot be resolved, and that case is
            // rejected the same way as a disallowed type.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Unexpected type in save file: " + typeName);
            return type;
        }

        static bool IsAllowed(Type type)
        {
            // Arrays are judged by their element type, so short[] and int[] pass, and arrays of
            // arrays recurse down to the innermost element.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsPrimitive || type == typeof(string))
                return true;
            // Any type from the assembly that holds PlayerData passes, including all the nested
            // Data classes.
            if (type.Assembly == typeof(PlayerData).Assembly)
                return true;
            // Every generic argument must pass as well. For Dictionary<byte, List<short>>, the
            // check covers byte, then List<short> (short, then the List`1 definition), then the
            // Dictionary`2 definition against the namespace test below.
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                        return false;
                }
                type = type.GetGenericTypeDefinition();
            }
            // Non-generic types and generic definitions that reach this point need this exact
            // namespace. Nullable<int>, for example, passes its argument check but fails here
            // because its namespace is System.
            return type.Namespace == "System.Collections.Generic";
        }
    }
}
