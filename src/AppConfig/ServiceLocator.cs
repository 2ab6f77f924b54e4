/*
 * Hands out one shared instance per type from a lazily created global locator. Each type is built
 * with its parameterless constructor on first request, and that same object is returned
 * afterwards.
 */
using System;
using System.Collections.Generic;
using App.Core;
using UnityEngine;

namespace AppConfig {

    public class ServiceLocator {
        private static ServiceLocator mStorage;

        private Dictionary<Type, object> mInstances = new Dictionary<Type, object>();

        public ServiceLocator() {
        }

        public static ServiceLocator GetInstance() {
            // The shared locator is created on first call; objects made with new ServiceLocator()
            // keep their own separate maps.
            return mStorage ?? (mStorage = new ServiceLocator());
        }
        
        public T Get<T>() where T : class, new() {
            object obj;
            T instance;
            if (!mInstances.TryGetValue(typeof(T), out obj)) {
                instance = new T();
                mInstances.Add(typeof(T), instance);
                return instance;
            }
            // Entries are stored under typeof(T) with an object of T, so this cast succeeds; the
            // assert checks that.
            instance = (obj as T);
            Global.Assert(instance != null);
            return instance;
        }
    }

}
