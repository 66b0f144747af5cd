/*
 * Loads the static data once: the first read of Instance parses the text asset, and every later
 * read returns the same object. The constructor deserializes the JSON into one list per table,
 * then indexes each table by record id, except texts, which are indexed by position. It includes
 * fields and wraps each plain value in a DbField. A duplicate id or a missing table makes
 * construction throw.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using MMO.DbProxy.StaticData;
using UnityEngine;

// The game's static data: vehicles, weapons, bullets, interactors, custom items and texts, read once from the text
// asset "StaticDb" (Resources/StaticDb.json), where each table is a list of records with plain values.
public class StaticDb
{
    static StaticDb s_instance;

    public static StaticDb Instance
    {
        get
        {
            if (s_instance == null)
            {
                // A missing asset makes Resources.Load return null, so reading .text throws here.
                s_instance = new StaticDb(Resources.Load<TextAsset>("StaticDb").text);
            }
            return s_instance;
        }
    }

    // A new blank vehicle record, for the upgrade screens to fill and modify.
    public static StaticData.vehicle InstantiateVehicleRecord
    {
        // Each read makes a new record whose columns hold 0 or null; gold_mult is null because it
        // has no initializer.
        get { return new StaticData.vehicle(); }
    }

    public DbTable<StaticData.vehicle> vehicle { get; private set; }
    public DbTable<StaticData.weapon> weapon { get; private set; }
    public DbTable<StaticData.bullet> bullet { get; private set; }
    public DbTable<StaticData.interactor> interactor { get; private set; }
    public DbTable<StaticData.custom_item> custom_item { get; private set; }
    // By the text's place in the file.
    public DbTable<StaticData.text> text { get; private set; }

    class DataFile
    {
        /// <summary>
        /// These names must match the JSON keys, which the default options compare
        /// case-sensitively.
        /// </summary>
        public List<StaticData.vehicle> vehicle;
        public List<StaticData.weapon> weapon;
        public List<StaticData.bullet> bullet;
        public List<StaticData.interactor> interactor;
        public List<StaticData.custom_item> custom_item;
        public List<StaticData.text> text;
    }

    public StaticDb(string json)
    {
        // Records keep their columns in public fields, which System.Text.Json skips unless
        // IncludeFields is set.
        JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        options.Converters.Add(new DbFieldConverter());
        DataFile file = JsonSerializer.Deserialize<DataFile>(json, options);

        vehicle = ById(file.vehicle, r => r.id.Value);
        weapon = ById(file.weapon, r => r.id.Value);
        bullet = ById(file.bullet, r => r.id.Value);
        interactor = ById(file.interactor, r => r.id.Value);
        custom_item = ById(file.custom_item, r => r.id.Value);
        text = new DbTable<StaticData.text>();
        for (int i = 0; i < file.text.Count; i++)
        {
            // The first text gets key 0, the second key 1.
            text.Add(i, file.text[i]);
        }
    }

    static DbTable<T> ById<T>(List<T> records, Func<T, int> id)
    {
        DbTable<T> table = new DbTable<T>();
        foreach (T record in records)
        {
            // Add, not the indexer: two records with id 5 throw ArgumentException instead of one
            // replacing the other.
            table.Add(id(record), record);
        }
        return table;
    }

    // Reads a DbField<T> column from a plain JSON value.
    class DbFieldConverter : JsonConverterFactory
    {
        public override bool CanConvert(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DbField<>);
        }

        public override JsonConverter CreateConverter(Type type, JsonSerializerOptions options)
        {
            // Builds the reader for the column's value type, e.g. Converter<float> for a
            // DbField<float>.
            return (JsonConverter)Activator.CreateInstance(typeof(Converter<>).MakeGenericType(type.GetGenericArguments()[0]));
        }

        class Converter<T> : JsonConverter<DbField<T>>
        {
            public override DbField<T> Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
            {
                // Reads the value token as T and wraps it, so 2.5 in a float column gives Value
                // 2.5f.
                return new DbField<T>(JsonSerializer.Deserialize<T>(ref reader, options));
            }

            public override void Write(Utf8JsonWriter writer, DbField<T> field, JsonSerializerOptions options)
            {
                JsonSerializer.Serialize(writer, field.Value, options);
            }
        }
    }
}
