/*
 * Wraps one MongoDB client and database behind a lazily built shared instance. Its query helpers
 * fetch either the first match or all matches from a named collection. The filter can be a BSON
 * document, a typed expression, or nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using MongoDB.Driver;
using System.Linq.Expressions;
using MongoDB.Bson;
using System;

public class MongoDBConnector
{
	/// <summary>
	/// Lazy&lt;T&gt; uses thread-safe creation by default, so the client is built once, on the
	/// first access to Instance.
	/// </summary>
	private static readonly Lazy<MongoDBConnector> lazy = new Lazy<MongoDBConnector>(() => new MongoDBConnector());

	public static MongoDBConnector Instance => lazy.Value;

	private const string MONGO_URI = "mongodb://127.0.0.1:27017/";
	private const string MONGO_DB = "mmodatabase";

	private MongoClient client;
	private IMongoDatabase db;
	public IMongoDatabase Db { get => db; set => db = value; }

	private MongoDBConnector()
	{
		client = new MongoClient(MONGO_URI);
		db = client.GetDatabase(MONGO_DB);
	}

	public T FindDocument<T>(string collectionName, BsonDocument filter)
	{
		// FirstOrDefault yields default(T), such as null for classes, when no document matches the
		// filter.
		return db.GetCollection<T>(collectionName).Find(filter).FirstOrDefault();
	}

	public T FindDocument<T>(string collectionName)
	{
		// An empty BsonDocument matches every document, so this returns whichever one comes first,
		// or default(T) when the collection is empty.
		return db.GetCollection<T>(collectionName).Find(new BsonDocument()).FirstOrDefault();
	}

	public T FindDocument<T>(string collectionName, Expression<Func<T, bool>> expression)
	{
		return db.GetCollection<T>(collectionName).Find(expression).FirstOrDefault();
	}


	public List<T> FindDocuments<T>(string collectionName, BsonDocument filter)
	{
		var coll = db.GetCollection<T>(collectionName);
		return coll.Find(filter).ToList();
	}

	public List<T> FindDocuments<T>(string collectionName)
	{
		var coll = db.GetCollection<T>(collectionName);
		return coll.Find(new BsonDocument()).ToList();
	}

	public List<T> FindDocuments<T>(string collectionName, Expression<Func<T, bool>> expr)
	{
		return db.GetCollection<T>(collectionName).Find(expr).ToList();
	}
}
