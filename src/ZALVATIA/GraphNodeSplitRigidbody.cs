/*
 * Exposes a Rigidbody's pose, motion and physics settings as nine outputs. It does this by handing
 * the GraphNodeSplitComplex base one selector lambda per property, and keeps no state or
 * processing of its own.
 */
using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to Split a Rigidbody
   // See -> https://docs.unity3d.com/ScriptReference/Rigidbody.html
   [GraphNode("Split/Rigidbody")]
   public class GraphNodeSplitRigidbody : GraphNodeSplitComplex<Rigidbody>
   {
      public GraphNodeSplitRigidbody()
      {
         AddOutput<Vector3>("POS", "Position", "Position",                 
            x => x.position);

         AddOutput<Quaternion>("ROT", "Rotation", "Rotation",              
            x => x.rotation);

         // Unity reports velocity in world space, in units per second.
         AddOutput<Vector3>("VEL", "Velocity", "Velocity",                 
            x => x.velocity);

         // Unity reports angular velocity in radians per second.
         AddOutput<Vector3>("ANG", "Ang. Velocity", "Angular Velocity",    
            x => x.angularVelocity);

         AddOutput<bool>("DTC", "Detect Collisions", "Detect Collisions",  
            x => x.detectCollisions);

         AddOutput<bool>("FZR", "Freeze Rotation", "Freeze Rotation",      
            x => x.freezeRotation);

         AddOutput<bool>("KIN", "Is Kinematic", "Is Kinematic",            
            x => x.isKinematic);

         AddOutput<float>("MAS", "Mass", "Mass",                           
            x => x.mass);

         AddOutput<bool>("GRV", "Use Gravity", "Use Gravity",              
            x => x.useGravity);
      }
   }
}
