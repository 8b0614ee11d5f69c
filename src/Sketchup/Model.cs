/*
 * Wraps a Ruby model object behind IModel, turning each property and method into one or more
 * rb_funcallv calls on the wrapped Value and converting the results into wrapper objects or
 * GlmSharp vectors and matrices. Accessors build a fresh wrapper on every read instead of caching
 * one, so each read is a new Ruby call. Observer, tool and definition methods first fetch a child
 * collection ("definitions" or "tools") from the model and then act on it. Scattered instance data
 * comes from a hash exposed by a Ruby constant named Common, looked up by the definitions
 * collection's entityID and merged per component definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;
using Point3D = Eltador.Sketchup.SketchupApi.RubyImpl.Geom.Point3D;
using Vector3D = Eltador.Sketchup.SketchupApi.RubyImpl.Geom.Vector3D;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Model : RubyInstance, IModel
    {
        /// <summary>
        /// Cached id for the "instances" method, reused on every iteration of the definition scan
        /// in GetDefinitionOfEntity.
        /// </summary>
        private static readonly RubyId IdInstances = "instances";

        public Model(RubyValue value) : base(value)
        {
        }

        /// <summary>
        /// The id comes from object_id of the model's definitions collection, not of the model
        /// itself, and the result is cast to long.
        /// </summary>
        public long UniqueId => (long) RubyApi.Do.rb_funcallv(RubyApi.Do.rb_funcallv(Value, "definitions"), "object_id");

        public IAttributeDictionary AttributeDictionary(string name, bool create = false)
        {
            // The create flag is forwarded to Ruby; a nil reply means the dictionary is missing
            // and was not created, which maps to null.
            var attrDict = RubyApi.Do.rb_funcallv(Value, "attribute_dictionary", name, create);
            return attrDict == RubyValue.Nil ? null : new AttributeDictionary(attrDict);
        }

        public IAttributeDictionaries AttributeDictionaries
        {
            get
            {
                var attrDicts = RubyApi.Do.rb_funcallv(Value, "attribute_dictionaries");
                // Nil from Ruby, when the model has no dictionaries, becomes null instead of an
                // empty wrapper.
                return attrDicts == RubyValue.Nil ? null : new AttributeDictionaries(attrDicts);
            }
        }

        public Tuple<dvec3, dvec3> Bounds
        {
            get
            {
                // Item1 of the tuple holds the bounding box's min corner and Item2 its max corner,
                // each converted to dvec3.
                var bounds = RubyApi.Do.rb_funcallv(Value, "bounds");
                var min = Point3D.ToDvec(RubyApi.Do.rb_funcallv(bounds, "min"));
                var max = Point3D.ToDvec(RubyApi.Do.rb_funcallv(bounds, "max"));
                return new Tuple<dvec3, dvec3>(min, max);
            }
        }

        /// <summary>
        /// Each read wraps a newly fetched Ruby collection, so two reads give two distinct wrapper
        /// objects.
        /// </summary>
        public IEntities Entities => new Entities(RubyApi.Do.rb_funcallv(Value, "entities"));

        public ILayers Layers => new Layers(RubyApi.Do.rb_funcallv(Value, "layers"));

        public IPages Pages => new Pages(RubyApi.Do.rb_funcallv(Value, "pages"));

        public dmat4 EditTransform => Transformation.ToMat(RubyApi.Do.rb_funcallv(Value, "edit_transform"));

        public ISelection Selection => new Selection(RubyApi.Do.rb_funcallv(Value, "selection"));

        /// <summary>
        /// The returned RubyValue is converted implicitly to string.
        /// </summary>
        public string Title => RubyApi.Do.rb_funcallv(Value, "title");

        public string Path => RubyApi.Do.rb_funcallv(Value, "path");

        public IEntity[] ActivePath
        {
            get
            {
                var activePath = RubyApi.Do.rb_funcallv(Value, "active_path");
                // A nil active path gives an empty array; otherwise each element is wrapped
                // through Entity.Create.
                return activePath == RubyValue.Nil ? new IEntity[0] : Array.ConvertAll((RubyValue[]) activePath, Entity.Create);
            }
        }

        public IMaterials Materials => new Materials(RubyApi.Do.rb_funcallv(Value, "materials"));

        public bool IsGeoreferenced => RubyApi.Do.rb_funcallv(Value, "georeferenced?");

        public IShadowInfo ShadowInfo => new ShadowInfo(RubyApi.Do.rb_funcallv(Value, "shadow_info"));

        public IRenderingOptions RenderingOptions => new RenderingOptions(RubyApi.Do.rb_funcallv(Value, "rendering_options"));

        public IOptionsManager Options => new OptionsManager(RubyApi.Do.rb_funcallv(Value, "options"));

        public bool IsValid => RubyApi.Do.rb_funcallv(Value, "valid?");

        public void AddObserver(IModelObserver observer)
        {
            // GetRubyValue maps the .NET observer to its Ruby counterpart, and RemoveObserver uses
            // the same mapping, so removal only matches when the same Ruby object comes back for
            // the same observer.
            var obs = ModelObserver.GetRubyValue(observer);
            RubyApi.Do.rb_funcallv(Value, "add_observer", obs);
        }

        public void RemoveObserver(IModelObserver observer)
        {
            var obs = ModelObserver.GetRubyValue(observer);
            RubyApi.Do.rb_funcallv(Value, "remove_observer", obs);
        }

        public void AddObserver(IDefinitionsObserver observer)
        {
            var obs = DefinitionsObserver.GetRubyValue(observer);
            // Definitions observers attach to the definitions collection rather than to the model.
            var definitions = RubyApi.Do.rb_funcallv(Value, "definitions");
            RubyApi.Do.rb_funcallv(definitions, "add_observer", obs);
        }

        public void RemoveObserver(IDefinitionsObserver observer)
        {
            var obs = DefinitionsObserver.GetRubyValue(observer);
            var definitions = RubyApi.Do.rb_funcallv(Value, "definitions");
            RubyApi.Do.rb_funcallv(definitions, "remove_observer", obs);
        }

        public void AddObserver(IToolsObserver observer)
        {
            var obs = ToolsObserver.GetRubyValue(observer);
            // Tools observers attach to the model's tools object.
            var tools = RubyApi.Do.rb_funcallv(Value, "tools");
            RubyApi.Do.rb_funcallv(tools, "add_observer", obs);
        }

        public void RemoveObserver(IToolsObserver observer)
        {
            var obs = ToolsObserver.GetRubyValue(observer);
            var tools = RubyApi.Do.rb_funcallv(Value, "tools");
            RubyApi.Do.rb_funcallv(tools, "remove_observer", obs);
        }

        public void SelectTool(ITool tool)
        {
            var t = Tool.GetRubyValue(tool);
            RubyApi.Do.rb_funcallv(Value, "select_tool", t);
        }

        public bool PushTool(ITool tool)
        {
            var t = Tool.GetRubyValue(tool);
            var tools = RubyApi.Do.rb_funcallv(Value, "tools");
            // The reply from push_tool is converted to bool.
            return RubyApi.Do.rb_funcallv(tools, "push_tool", t);
        }

        public void PopTool()
        {
            var tools = RubyApi.Do.rb_funcallv(Value, "tools");
            RubyApi.Do.rb_funcallv(tools, "pop_tool");
        }

        public int GetActiveToolId()
        {
            var tools = RubyApi.Do.rb_funcallv(Value, "tools");
            var id = RubyApi.Do.rb_funcallv(tools, "active_tool_id");
            // A nil active_tool_id maps to -1.
            return id == RubyValue.Nil ? -1 : (int) id;
        }

        public IComponentDefinition[] Definitions()
        {
            var definitions = RubyApi.Do.rb_funcallv(Value, "definitions");
            // Each definition from the to_a snapshot is wrapped directly as a ComponentDefinition,
            // not through Entity.Create.
            return Array.ConvertAll((RubyValue[]) RubyApi.Do.rb_funcallv(definitions, "to_a"),
                value => (IComponentDefinition) new ComponentDefinition(value));
        }

        public IComponentDefinition GetDefinitionOfEntity(IEntity entity)
        {
            // The entity must implement IRubyInstance, or this cast throws.
            var e = ((IRubyInstance) entity).Value;
            var definitions = RubyApi.Do.rb_funcallv(Value, "definitions");
            // Linear scan over every definition and its instances array, returning the first
            // definition whose instances contain the entity, or null if none does.
            foreach (var d in (RubyValue[]) RubyApi.Do.rb_funcallv(definitions, "to_a"))
            {
                var instances = (RubyValue[]) RubyApi.Do.rb_funcallv(d, IdInstances);
                if (instances.Contains(e))
                {
                    return new ComponentDefinition(d);
                }
            }

            return null;
        }

        public dvec4? ActiveSectionPlane()
        {
            var entities = RubyApi.Do.rb_funcallv(Value, "entities");
            var sectionPlane = RubyApi.Do.rb_funcallv(entities, "active_section_plane");
            if (sectionPlane == RubyValue.Nil)
            {
                return null;
            }

            var plane = (RubyValue[]) RubyApi.Do.rb_funcallv(sectionPlane, "get_plane");
            // The plane is expected as four coefficients; any other length gives null. For
            // example, [0, 0, 1, -5] becomes dvec4(0, 0, 1, -5).
            if (plane.Length != 4)
            {
                return null;
            }

            var p = Array.ConvertAll(plane, x => (double) x);
            return new dvec4(p[0], p[1], p[2], p[3]);
        }

        /// <summary>
        /// The Ruby data is a hash of plugin keys to hashes of definition to instance arrays;
        /// results for the same definition from several plugins are concatenated. If one plugin
        /// lists 2 instances and another 3, the entry holds 5 matrices, the earlier plugin's first.
        /// Merging only happens when ComponentDefinition keys compare equal.
        /// </summary>
        public Dictionary<IComponentDefinition, dmat4[]> GetSkatteredInstances()
        {
            var result = new Dictionary<IComponentDefinition, dmat4[]>();
            var skatteredInstances = GetRenderInstances();
            if (skatteredInstances != RubyValue.Nil)
            {
                RubyApi.Do.rb_hash_foreach(skatteredInstances, (plugin, definitions, data) =>
                {
                    RubyApi.Do.rb_hash_foreach(definitions, (definition, instances, data0) =>
                    {
                        var transformations = ParseTransformations(instances);
                        var cd = new ComponentDefinition(definition);
                        if (result.TryGetValue(cd, out var trs))
                        {
                            transformations = Enumerable.Concat(trs, transformations).ToArray();
                        }

                        result[cd] = transformations;
                        // Returning 0 tells rb_hash_foreach to continue to the next entry.
                        return 0;
                    }, RubyValue.Nil);
                    return 0;
                }, RubyValue.Nil);
            }

            return result;
        }

        public dmat4[] GetSkatteredInstances(IComponentDefinition definition)
        {
            var result = new List<dmat4>();
            var skatteredInstances = GetRenderInstances();
            if (skatteredInstances != RubyValue.Nil)
            {
                RubyApi.Do.rb_hash_foreach(skatteredInstances, (plugin, definitions, data) =>
                {
                    // Looks up this definition's Ruby value in each plugin's hash; plugins without
                    // an entry return nil and are skipped.
                    var o = RubyApi.Do.rb_hash_aref(definitions, ((IRubyInstance) definition).Value);
                    if (o != RubyValue.Nil)
                    {
                        var transformations = ParseTransformations(o);
                        result.AddRange(transformations);
                    }

                    return 0;
                }, RubyValue.Nil);
            }

            return result.ToArray();
        }

        private dmat4[] ParseTransformations(RubyValue instances)
        {
            // Each instance entry is a hash whose "transformation" value is converted to a dmat4.
            return Array.ConvertAll((RubyValue[]) instances, 
                hash => Transformation.ToMat(RubyApi.Do.rb_hash_aref(hash, (RubyValue) (RubyId) "transformation")));
        }

        private RubyValue GetRenderInstances()
        {
            // If Common is not defined or lacks render_instances, Nil is returned, and both
            // GetSkatteredInstances overloads then return empty results.
            if (RubyApi.Do.rb_funcallv(RubyApi.Object, "const_defined?", "Common"))
            {
                var common = RubyApi.Do.rb_const_get(RubyApi.Object, "Common");
                // The all-models hash is indexed by the id from GetModelId to get this model's
                // entry.
                if (RubyApi.Do.rb_funcallv(common, "respond_to?", "render_instances"))
                {
// ReSharper disable StringLiteralTypo
                    var allModels = RubyApi.Do.rb_funcallv(common, "render_instances");
// ReSharper restore StringLiteralTypo
                    return RubyApi.Do.rb_hash_aref(allModels, GetModelId());
                }
            }

            return RubyValue.Nil;
        }

        private RubyValue GetModelId()
        {
            // This uses the definitions collection's entityID, which differs from UniqueId, which
            // uses object_id.
            var definitions = RubyApi.Do.rb_funcallv(Value, "definitions");
// ReSharper disable once StringLiteralTypo
            return RubyApi.Do.rb_funcallv(definitions, "entityID");
        }

        public IComponentDefinition CreateDefinition(string name)
        {
            var definitions = RubyApi.Do.rb_funcallv(Value, "definitions");
            // The new definition is wrapped through Entity.Create and cast; a null result raises
            // an exception.
            var newDefinition = (ComponentDefinition) Entity.Create(RubyApi.Do.rb_funcallv(definitions, "add", name));
            if (newDefinition == null)
            {
                throw new Exception("ComponentDefinition could not be created");
            }

            return newDefinition;
        }

        public IComponentInstance CreateInstance(IComponentDefinition definition, dmat4 transformation)
        {
            // active_entities targets the context currently open for editing, so the instance may
            // land inside a group or component rather than at the model root.
            var activeEntities = RubyApi.Do.rb_funcallv(Value, "active_entities");
            var rubyTransformation = Transformation.ToRuby(transformation);
            return new ComponentInstance(
                RubyApi.Do.rb_funcallv(activeEntities, "add_instance", ((IRubyInstance) definition).Value, rubyTransformation));
        }

        public void PlaceComponent(IComponentDefinition definition, bool repeat)
        {
            RubyApi.Do.rb_funcallv(Value, "place_component", ((IRubyInstance) definition).Value, repeat);
        }

        public bool StartOperation(string name, bool transparent)
        {
            // The arguments map to start_operation's name, disable_ui = true, next_transparent =
            // false, and transparent; callers end the operation with CommitOperation or
            // AbortOperation.
            return RubyApi.Do.rb_funcallv(Value, "start_operation", name, RubyValue.True, RubyValue.False,
                transparent);
        }

        public bool AbortOperation() => (bool) RubyApi.Do.rb_funcallv(Value, "abort_operation");

        public bool CommitOperation() => (bool) RubyApi.Do.rb_funcallv(Value, "commit_operation");

        public bool CloseActive() => (bool) RubyApi.Do.rb_funcallv(Value, "close_active");

        public IEntity[] FindEntityById(params EntityId[] entityIds)
        {
            // All ids are packed into one Ruby array passed as a single argument; each result is
            // wrapped with Entity.Create.
            var args = Array.ConvertAll(entityIds, (id) => (RubyValue) id.Value);
            var array = RubyApi.Do.rb_ary_new_from_values(args.Length, args);
            return Array.ConvertAll((RubyValue[])RubyApi.Do.rb_funcallv(Value, "find_entity_by_id", array),
                Entity.Create);
        }

        public dvec3? RayTest(dvec3 point, dvec3 direction)
        {
            var ray = RubyApi.Do.rb_ary_new_from_values(2,
                Point3D.ToRuby(point), Vector3D.ToRuby(direction));
            // Only the first element of the hit array, the intersection point, is kept; nil means
            // nothing was hit and gives null.
            var hit = RubyApi.Do.rb_funcallv(Value, "raytest", ray, RubyValue.True);
            return hit == RubyValue.Nil ? null : (dvec3?) Point3D.ToDvec(((RubyValue[]) hit)[0]);
        }

        public IView ActiveView => new View(RubyApi.Do.rb_funcallv(Value, "active_view"));

        /// <summary>
        /// Maps a nil Ruby value to null so callers get no wrapper for a missing model.
        /// </summary>
        public static IModel Create(RubyValue value)
        {
            return value == RubyValue.Nil ? null : new Model(value);
        }

        /// <summary>
        /// Dispose does nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
