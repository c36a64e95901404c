// The typed commands, one a line, that stand in for a player's taps (a path names objects from a root down, by name;
// name[n] is the n-th of the children of that name): tree [path] (active objects under path, with
// their texts), click <path> [x y] (what a tap does, at screen point x y: the Button's onClick, the pointer
// down and click handlers), tap [x y] (a tap on the screen, on nothing in particular), drag <path> <path> [x y] (an
// object dragged onto another, let go at a point of the screen: its drag handlers, the other's drop handlers), type <text> (what is typed on the next
// keyboard the game opens), graph <file> (a graph file of data/ run on a new object), prefab <file> (an object tree
// of data/, its mesh UI buttons logging their clicks), call <path> <Component>.<Method> [args]
// (what a button's wiring in a prefab would call; an argument that is a component is given by its object's path),
// link <uri> (a link the device hands the game), wait <seconds>, quit.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
    public class Taps
    {
        private readonly GameServer gameServer;

        public Taps(GameServer gameServer)
        {
            this.gameServer = gameServer;
        }

        /// <summary>Runs one command; returns how many seconds to let the game run before the next one.</summary>
        public float Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return 0;
            }
            Console.WriteLine("> " + line.Trim());
            try
            {
                switch (words[0])
                {
                    case "tree":
                        Tree(words.Length > 1 ? Find(words[1]) : null);
                        return 0;
                    case "click":
                        Click(Need(words, 1), words.Skip(2).Select(Number).ToArray());
                        return 0;
                    case "tap":
                        Input.Tap(words.Length > 2 ? new Vector2(Number(words[1]), Number(words[2])) : new Vector2(Screen.width / 2f, Screen.height / 2f));
                        return 0;
                    case "drag":
                        Drag(Need(words, 1), Need(words, 2), words.Skip(3).Select(Number).ToArray());
                        return 0;
                    case "type":
                        // the text the next keyboard the game opens is given
                        TouchScreenKeyboard.Typed = line.Trim().Substring(4).Trim();
                        return 0;
                    case "call":
                        Call(Need(words, 1), Need(words, 2), words.Skip(3).ToArray());
                        return 0;
                    case "graph":
                        // a graph file of data/ run by a GraphController on a new object named after it
                        new GameObject(System.IO.Path.GetFileNameWithoutExtension(Need(words, 1))).AddComponent<ZALVATIA.GraphController>()
                            .SetGraph(ZALVATIA.GraphJSON.ConstructGraphFromJSON(System.IO.File.ReadAllText(System.IO.Path.Combine(Folders.Data(), words[1]))));
                        return 0;
                    case "prefab":
                        // an object tree of data/ (PrefabFile); its mesh UI buttons log their clicks, as a scene's script would
                        foreach (UIButton button in PrefabFile.Load(System.IO.Path.Combine(Folders.Data(), Need(words, 1))).GetComponentsInChildren<UIButton>())
                        {
                            button.onClickEvent += control => Debug.Log("ui: " + control.name + " clicked");
                            button.onReleaseEvent += control => Debug.Log("ui: " + control.name + " released");
                        }
                        return 0;
                    case "gameserver":
                        // the game server stand-in stops (its matches cut off) or starts again
                        if (Need(words, 1) == "stop")
                        {
                            gameServer.Stop();
                        }
                        else
                        {
                            gameServer.Start();
                        }
                        return 0;
                    case "link":
                        // a link the device hands the game, as the OS does when a link opens it
                        DeepLinkManager.Instance.HandleDeeplink(new Uri(Need(words, 1)));
                        return 0;
                    case "wait":
                        return float.Parse(Need(words, 1), System.Globalization.CultureInfo.InvariantCulture);
                    case "quit":
                        Application.Quit();
                        return 0;
                    default:
                        Console.WriteLine("unknown command: " + words[0]);
                        return 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e.Message));
                return 0;
            }
        }

        private static float Number(string word)
        {
            return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Need(string[] words, int index)
        {
            if (words.Length <= index)
            {
                throw new ArgumentException("missing argument");
            }
            return words[index];
        }

        /// <summary>The active object at a path of names from a root object, e.g. "UIRoot/Home/PlayButton" (a space as %20, a slash in a name as %2F).</summary>
        private static GameObject Find(string path)
        {
            string[] names = path.Split('/').Select(Uri.UnescapeDataString).ToArray();
            foreach (GameObject root in SceneManager.GetAllRootGameObjects())
            {
                if (root.name != names[0] || !root.activeInHierarchy)
                {
                    continue;
                }
                Transform found = root.transform;
                for (int i = 1; i < names.Length && found != null; i++)
                {
                    found = Child(found, names[i]);
                }
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            throw new ArgumentException("no active object at " + path);
        }

        /// <summary>The child of that name; "name[n]" is the n-th (from 0) of the children of that name.</summary>
        private static Transform Child(Transform parent, string name)
        {
            int index = 0;
            int open = name.LastIndexOf('[');
            if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out index))
            {
                name = name.Substring(0, open);
            }
            foreach (Transform child in parent)
            {
                if (child.name == name && index-- == 0)
                {
                    return child;
                }
            }
            return null;
        }

        private static void Tree(GameObject from)
        {
            if (from != null)
            {
                Print(from.transform, 0);
                return;
            }
            foreach (GameObject root in SceneManager.GetAllRootGameObjects())
            {
                if (root.activeInHierarchy)
                {
                    Print(root.transform, 0);
                }
            }
        }

        private static void Print(Transform node, int depth)
        {
            var line = new StringBuilder(new string(' ', depth * 2)).Append(node.name);
            foreach (Component component in node.GetComponents<Component>())
            {
                PropertyInfo text = component.GetType().GetProperty("text", typeof(string));
                if (text != null && component is Behaviour)
                {
                    line.Append(" \"").Append(text.GetValue(component)).Append('"');
                }
                if (component is UIElement element)
                {
                    // a mesh UI element: where its layout placed it
                    line.Append(" [").Append(element.FinalRect.x).Append(',').Append(element.FinalRect.y).Append(' ')
                        .Append(element.RenderSize.width).Append('x').Append(element.RenderSize.height).Append(']');
                }
            }
            Console.WriteLine(line);
            foreach (Transform child in node)
            {
                if (child.gameObject.activeSelf)
                {
                    Print(child, depth + 1);
                }
            }
        }

        private static void Click(string path, float[] point)
        {
            GameObject target = Find(path);
            var data = new PointerEventData(EventSystem.current);
            if (point.Length == 2)
            {
                data.position = new Vector2(point[0], point[1]);
            }
            Input.Tap(data.position);
            foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>())
            {
                handler.OnPointerDown(data);
            }
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(data);
            }
        }

        private static void Drag(string path, string onto, float[] point)
        {
            GameObject dragged = Find(path);
            GameObject target = Find(onto);
            var data = new PointerEventData(EventSystem.current) { pointerDrag = dragged };
            if (point.Length == 2)
            {
                data.position = new Vector2(point[0], point[1]);
            }
            foreach (IBeginDragHandler handler in dragged.GetComponents<IBeginDragHandler>())
            {
                handler.OnBeginDrag(data);
            }
            foreach (IDropHandler handler in target.GetComponents<IDropHandler>())
            {
                handler.OnDrop(data);
            }
            foreach (IEndDragHandler handler in dragged.GetComponents<IEndDragHandler>())
            {
                handler.OnEndDrag(data);
            }
        }

        private static void Call(string path, string method, string[] args)
        {
            GameObject target = Find(path);
            string[] parts = method.Split('.');
            Component component = target.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == parts[0]);
            if (component == null)
            {
                throw new ArgumentException("no " + parts[0] + " on " + path);
            }
            MethodInfo info = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
            if (info == null)
            {
                throw new ArgumentException("no " + method + " taking " + args.Length + " arguments");
            }
            object[] values = info.GetParameters()
                .Select((p, i) => typeof(Component).IsAssignableFrom(p.ParameterType) ? Find(args[i]).GetComponent(p.ParameterType)
                    : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
                    : Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture))
                .ToArray();
            info.Invoke(component, values);
        }
    }
}
