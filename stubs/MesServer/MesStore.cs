// Stand-in MES (see README.md): what the MES was told, kept in memory, and the answers drawn from it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MesServer
{
    public class Material
    {
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
        public string MaterialStatus { get; set; }
    }

    /// <summary>The MES's answer: Code 0 done, 1 refused with the reason in Message.</summary>
    public class MesAnswer
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
    }

    public class OutNeedStoskRequest
    {
        public string TaskNum { get; set; }
        public List<string> Areas { get; set; }
        public int Kind { get; set; }
        public string MaterialType { get; set; }
        public string Process { get; set; }
        public string Target { get; set; }
    }

    public class OutStockMaterMoveRequest
    {
        public string Devid { get; set; }
        public string MaterialType { get; set; }
        public int Kind { get; set; }
        public int Qty { get; set; }
    }

    public class InStockMaterBindRequest
    {
        public string Devid { get; set; }
        public string MaterialType { get; set; }
        public string BarCode { get; set; }
        public string MaterialStatus { get; set; }
        public int Kind { get; set; }
    }

    public class EquipUnloadingRequest
    {
        public string Devid { get; set; }
        public string MaterialType { get; set; }
    }

    public class BakingFeedingBindingRequest
    {
        public string Devid { get; set; }
        public List<Material> Materials { get; set; }
    }

    public class PreTaskRequest
    {
        public string StationType { get; set; }
    }

    /// <summary>
    /// What the MES knows: the material at each place it was told of (a place stays known when it
    /// is emptied), every accepted call in order, and the tokens it issued. All members lock the store.
    /// </summary>
    public class MesStore
    {
        private readonly Dictionary<string, List<Material>> places = new Dictionary<string, List<Material>>();
        private readonly List<object> calls = new List<object>();
        private readonly HashSet<string> tokens = new HashSet<string>();

        /// <summary>The accepted calls, oldest first (the request objects above).</summary>
        public List<object> Calls { get { lock (this) { return calls.ToList(); } } }

        /// <summary>The material now at a place; null for a place the MES does not know.</summary>
        public List<Material> At(string place)
        {
            lock (this)
            {
                return places.TryGetValue(place, out List<Material> held) ? held.ToList() : null;
            }
        }

        public string IssueToken()
        {
            lock (this)
            {
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return token;
            }
        }

        public bool KnowsToken(string token)
        {
            lock (this) { return token != null && tokens.Contains(token); }
        }

        /// <summary>A material request for a task: the areas and target become known places; the answer names a material of the type held in one of the areas, if any.</summary>
        public MesAnswer OutNeedStosk(OutNeedStoskRequest r)
        {
            return Do(r, Missing(("TaskNum", r.TaskNum)), () =>
            {
                if (calls.OfType<OutNeedStoskRequest>().Any(c => c.TaskNum == r.TaskNum))
                {
                    return Refuse("任务号" + r.TaskNum + "已申请过");
                }
                foreach (string place in (r.Areas ?? new List<string>()).Append(r.Target).Where(p => !string.IsNullOrEmpty(p)))
                {
                    Held(place);
                }
                Material found = (r.Areas ?? new List<string>()).SelectMany(Held).FirstOrDefault(m => m.MaterialType == r.MaterialType);
                return new MesAnswer { MaterialType = r.MaterialType, BarCode = found?.BarCode };
            });
        }

        /// <summary>Material leaves a known place (all of it, or that of the type given).</summary>
        public MesAnswer OutStockMaterMove(OutStockMaterMoveRequest r)
        {
            return Do(r, Missing(("Devid", r.Devid)), () =>
            {
                if (!places.TryGetValue(r.Devid, out List<Material> held))
                {
                    return Refuse("未知库位:" + r.Devid);
                }
                List<Material> moved = held.Where(m => string.IsNullOrEmpty(r.MaterialType) || m.MaterialType == r.MaterialType).ToList();
                held.RemoveAll(moved.Contains);
                return new MesAnswer { MaterialType = r.MaterialType, BarCode = moved.LastOrDefault()?.BarCode };
            });
        }

        /// <summary>Material (or an empty tray, whose BarCode is the task number) is put at a place.</summary>
        public MesAnswer InStockMaterBind(InStockMaterBindRequest r)
        {
            return Do(r, Missing(("Devid", r.Devid), ("BarCode", r.BarCode)), () =>
            {
                Held(r.Devid).Add(new Material { BarCode = r.BarCode, MaterialType = r.MaterialType, MaterialStatus = r.MaterialStatus });
                return new MesAnswer { BarCode = r.BarCode, MaterialType = r.MaterialType };
            });
        }

        /// <summary>A device unloads: the answer is the material last bound or unloaded there; a device holding none is recorded as unloading the material type given.</summary>
        public MesAnswer EquipUnloading(EquipUnloadingRequest r)
        {
            return Do(r, Missing(("Devid", r.Devid)), () =>
            {
                if (!places.TryGetValue(r.Devid, out List<Material> held) || held.Count == 0)
                {
                    if (string.IsNullOrEmpty(r.MaterialType))
                    {
                        return Refuse(r.Devid + "没有物料");
                    }
                    held = Held(r.Devid);
                    held.Add(new Material { MaterialType = r.MaterialType });
                }
                return new MesAnswer { BarCode = held.Last().BarCode, MaterialType = held.Last().MaterialType };
            });
        }

        /// <summary>Materials fed into an oven.</summary>
        public MesAnswer BakingFeedingBinding(BakingFeedingBindingRequest r)
        {
            bool materials = r.Materials?.Count > 0 && r.Materials.All(m => !string.IsNullOrEmpty(m?.BarCode));
            return Do(r, Missing(("Devid", r.Devid), ("Materials", materials ? "ok" : null)), () =>
            {
                Held(r.Devid).AddRange(r.Materials);
                return new MesAnswer();
            });
        }

        public MesAnswer PreTask(PreTaskRequest r)
        {
            return Do(r, Missing(("StationType", r.StationType)), () => new MesAnswer());
        }

        /// <summary>The name of the first required field that is empty, or null.</summary>
        private static string Missing(params (string Name, string Value)[] fields)
        {
            return fields.FirstOrDefault(f => string.IsNullOrEmpty(f.Value)).Name;
        }

        private static MesAnswer Refuse(string reason) => new MesAnswer { Code = 1, Message = reason };

        private MesAnswer Do(object request, string missing, Func<MesAnswer> answer)
        {
            lock (this)
            {
                if (missing != null)
                {
                    return Refuse(missing + "不能为空");
                }
                MesAnswer back = answer();
                if (back.Code == 0)
                {
                    calls.Add(request);
                }
                return back;
            }
        }

        private List<Material> Held(string place)
        {
            if (!places.TryGetValue(place, out List<Material> held))
            {
                places[place] = held = new List<Material>();
            }
            return held;
        }
    }
}
