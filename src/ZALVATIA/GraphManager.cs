/*
 * Declares GraphManager as a MonoSingletonAuto over itself, with no members of its own.
 */
using UnityEngine;
namespace ZALVATIA {
    public class GraphManager : MonoSingletonAuto<GraphManager> {
    }
}
