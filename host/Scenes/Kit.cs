using System.Linq;
using BaseFrame;
using Bone2D;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What the scene builders make objects with: world objects in world units, UI objects under
    /// the Canvas in pixels (the Canvas is scaled 0.01, so 100 px is one world unit). Art is a
    /// blank placeholder named after what it shows.
    /// </summary>
    static class Kit
    {
        public static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, bool active = true) =>
            Place(new GameObject(name), parent, x, y, active);

        public static GameObject UI(string name, Transform parent, float x = 0, float y = 0, bool active = true) =>
            Place(new GameObject(name, typeof(RectTransform)), parent, x, y, active);

        static GameObject Place(GameObject go, Transform parent, float x, float y, bool active)
        {
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0);
            go.SetActive(active);
            return go;
        }

        public static Sprite Art(string name) => Resources.Load<Sprite>(name);

        public static Image Img(GameObject go, string sprite)
        {
            var image = go.AddComponent<Image>();
            image.sprite = Art(sprite);
            return image;
        }

        public static SpriteRenderer Spr(GameObject go, string sprite)
        {
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = Art(sprite);
            return renderer;
        }

        public static Armature Arm(GameObject go, params string[] clips)
        {
            var arm = go.AddComponent<Armature>();
            arm.anims = clips.ToList();
            return arm;
        }

        public static Slot Slot(GameObject go, int displayIndex = 0)
        {
            var slot = go.AddComponent<Slot>();
            slot.displayIndex = displayIndex;
            return slot;
        }

        /// <summary>A target collider, with an arrow pointing at it.</summary>
        public static CircleCollider2D Target(GameObject go, bool arrow = true, float radius = 0.3f)
        {
            var collider = go.AddComponent<CircleCollider2D>();
            collider.isTrigger = true;
            collider.radius = radius;
            if (arrow) Spr(Obj("Arrow", go.transform, 0, 0.5f), "arrow");
            return collider;
        }

        /// <summary>A tool on a plate: its image, its drag with the trigger point at its centre, its
        /// trigger collider, and its targets.</summary>
        public static CollisionTriggerTool Tool(Transform plate, string name, float x, params Collider2D[] targets)
        {
            var go = UI(name, plate, x, 0);
            Img(go, name);
            var drag = go.AddComponent<UGUIDrag>();
            drag.triggerPos = go.transform;
            var collider = go.AddComponent<CircleCollider2D>();
            collider.isTrigger = true;
            collider.radius = 20;
            var tool = go.AddComponent<CollisionTriggerTool>();
            tool.id = SceneName() + "_" + name;
            tool.drager = drag;
            tool.colliders = targets;
            return tool;
        }

        static string SceneName() => EngineLoop.SceneName;

        public static ParticleSystem Particle(string name, Transform parent = null) =>
            Obj(name, parent).AddComponent<ParticleSystem>();
    }
}
