// Placeholder for UnityEngine.Camera so that the UI stand-in builds alone; the engine's real stand-in replaces it on merge.
namespace UnityEngine { public class Camera : Behaviour { } }
