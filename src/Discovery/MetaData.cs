/*
 * Holds per-chunk data: the live entities in the chunk, plus a populated flag, a visit time and an
 * entity string that are saved. Load reads them from a values dictionary with defaults of 0 and
 * empty; Save writes them back.
 */
using System;
using SollaRio;
using UnityEngine;

using System.Collections.Generic;



namespace Discovery
{
    public class MetaData
    {
        public List<BaseEntity> mEntities = new List<BaseEntity>();

        public int mChunkX = -2134;
        public int mChunkZ = -2134;
        public int mTerrainPopulated;
        public float mInhabitedTime;

        public string mEntityData = String.Empty;

        internal void Load(TemplatesDatabase.ValuesDictionary vd)
        {
            mTerrainPopulated = vd.GetValue<int>("TerrainPopulated", 0);
            // The field is stored under the key "LastVisitTime".
            mInhabitedTime = vd.GetValue<float>("LastVisitTime", 0);
            mEntityData = vd.GetValue<string>("Entities", String.Empty);
        }

        internal void Save(TemplatesDatabase.ValuesDictionary vd)
        {
            vd.SetValue<int>("TerrainPopulated", mTerrainPopulated);
            vd.SetValue<float>("LastVisitTime", mInhabitedTime);

            // An empty entity string is not written, so the stored Entities value from an earlier
            // save stays as it was.
            if(mEntityData != String.Empty)
                vd.SetValue<string>("Entities", mEntityData);

        }
    }
}
