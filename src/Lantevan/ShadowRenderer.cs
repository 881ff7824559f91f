/*
 * Draws shadows into an offscreen texture and shows that texture on a quad in front of the main
 * camera. Start builds a circle mesh, a render texture unless one is assigned, a child camera that
 * sees only the shadow layer and renders into the texture, and a quad that displays it. DrawShadow
 * submits the circle for that camera on each call, LateUpdate keeps the camera size and quad scale
 * matched to the main camera, and OnDestroy removes what Start created. With an empty shadowLayer,
 * Start stops early and DrawShadow draws nothing.
 */
using UnityEngine;

namespace Lantevan
{
 // Adds a shadow occlusion layer to scene
 public class ShadowRenderer : MonoBehaviour
 {
  public LayerMask shadowLayer;
  public int shadowSortingOrder;
  public Color shadowColor = new Color(0f, 0f, 0f, 0.2f);
  public int shadowSmoothness = 14;
  public RenderTexture renderTexture;
  public int renderTextureSize;

  public float defaultSquash = 0.2f;
  public float defaultFalloff = 2f;

  private bool _ownsRenderTexure;
  private Scene _scene;
  private Camera _shadowCamera;
  private Mesh _shadowMesh;
  private Material _shadowMaterial;
  private MaterialPropertyBlock _shadowMaterialProperties;
  private GameObject _shadowQuadObj;

  void Start () 
  {
   _scene = gameObject.GetComponent<Scene>();
   // An empty mask leaves the mesh, camera and quad unset, which turns DrawShadow and LateUpdate
   // into no-ops.
   if ((int)shadowLayer == 0)
   {
    return;
   }

   _shadowMaterial = new Material(Shader.Find("Lantevan/Shadow"));
   // DrawShadow overrides _Color per draw through the property block using shadowColor.
   _shadowMaterial.color = new Color(0, 0, 0, 0.2f);
   _shadowMesh = CreateCircle(0.5f, shadowSmoothness);
   _shadowMaterialProperties = new MaterialPropertyBlock();
   
   Camera cam = Camera.main;

   if (renderTexture == null)
   {
    // Rounds to the nearest power of two, so 600 becomes 512; zero or negative sizes fall back to
    // 512.
    renderTextureSize = renderTextureSize > 0 ? Mathf.ClosestPowerOfTwo(renderTextureSize) : 512;
    renderTexture = new RenderTexture(renderTextureSize, renderTextureSize, 16, RenderTextureFormat.ARGB32);
    renderTexture.Create();
    // Only a texture created here is released in OnDestroy; an assigned one is left alone.
    _ownsRenderTexure = true;
   }

   GameObject shadowCamObj = new GameObject("ShadowCamera");
   shadowCamObj.transform.SetParent(cam.transform, false);
   shadowCamObj.transform.localPosition = new Vector3(0, 0, 0);

   _shadowCamera = shadowCamObj.AddComponent<Camera>();
   _shadowCamera.cullingMask = shadowLayer;
   _shadowCamera.targetTexture = renderTexture;
   _shadowCamera.clearFlags = CameraClearFlags.Color;
   // A fully transparent clear means only the drawn shadows show on the quad.
   _shadowCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
   _shadowCamera.orthographic = cam.orthographic;
   _shadowCamera.orthographicSize = cam.orthographicSize;
   _shadowCamera.aspect = cam.aspect;

   _shadowQuadObj= new GameObject("ShadowQuad");
  
   Material quadMateral = new Material(Shader.Find("Unlit/Transparent"));
   quadMateral.mainTexture = renderTexture;

   MeshRenderer meshRenderer = _shadowQuadObj.AddComponent<MeshRenderer>();
   meshRenderer.sharedMaterial = quadMateral;
   meshRenderer.sortingOrder = shadowSortingOrder;

   MeshFilter mf = _shadowQuadObj.AddComponent<MeshFilter>();
   mf.mesh = CreateQuad(1f, 1f);
   _shadowQuadObj.transform.parent = cam.transform;
   // Places the quad one unit ahead of the main camera on its local z axis.
   _shadowQuadObj.transform.localPosition = new Vector3(0, 0, 1f);
  }

  void OnValidate()
  {
   if (renderTexture != null)
   {
    renderTextureSize = renderTexture.width;
   } else
   {
    renderTextureSize = renderTextureSize > 0 ? Mathf.ClosestPowerOfTwo(renderTextureSize) : 512;
   }
  }

  void LateUpdate ()
  {
   if (_shadowCamera != null && _shadowQuadObj != null)
   {
    _shadowCamera.orthographicSize = Camera.main.orthographicSize;
    // Scales the quad to fill the view. For example, size 5 and aspect 1.6 give a quad 16 wide and
    // 10 high.
    _shadowQuadObj.transform.localScale = new Vector2(
     _shadowCamera.orthographicSize * 2f * _shadowCamera.aspect,
     _shadowCamera.orthographicSize * 2f
    );
   }
  }

  Mesh CreateQuad (float width, float height)
  {
   // Create a quad mesh.
   var w = width * 0.5f;
   var h = height * 0.5f;
   var mesh = new Mesh();

   mesh.name = "Quad";
   mesh.vertices = new Vector3[] {
    new Vector3(-w, -h, 0),
    new Vector3(-w, h, 0),
    new Vector3(w, -h, 0),
    new Vector3(w, h, 0)
   };
   mesh.uv = new Vector2[] {
    new Vector2(0.0f, 0.0f),
    new Vector2(0.0f, 1.0f),
    new Vector2(1.0f, 0.0f),
    new Vector2(1.0f, 1.0f),
   };

   mesh.triangles = new int[] {
    0, 1, 2,
    3, 2, 1
   };

   mesh.RecalculateNormals();
   return mesh;
  }

  Mesh CreateCircle (float radius, int numOfPoints)
  {
   // Holds n rim vertices plus the centre, with one triangle per rim segment.
   Vector3[] vertices = new Vector3[numOfPoints + 1];
   int[] triangles = new int[numOfPoints * 3];

   vertices[0] = Vector3.zero;
   var angleStep = Mathf.PI * 2f / numOfPoints;

   // Vertex 0 is the centre and vertices 1 to n are on the rim; the last wedge closes on vertex 1.
   for (int i = 0; i < numOfPoints; i++)
   {
    triangles[i * 3 + 0] = 0;
    triangles[i * 3 + 1] = (i + 1) % numOfPoints + 1;
    triangles[i * 3 + 2] = i + 1;
    vertices[i + 1] = new Vector3(
     Mathf.Cos(angleStep * i) * radius,
     Mathf.Sin(angleStep * i) * radius);
   }

   Mesh res = new Mesh();
   res.vertices = vertices;
   res.triangles = triangles;

   res.RecalculateNormals();

   return res;
  }

  public void DrawShadow (Vector2 point, Vector2 scale, float rotation, float alpha)
  {
   Color color = shadowColor;
   color.a *= alpha;

   if (_shadowMesh != null)
   {
    // Rotation arrives in radians and is turned into degrees about the z axis; scale stretches the
    // unit circle into an ellipse.
    Matrix4x4 mat = Matrix4x4.TRS(point, Quaternion.Euler(0f, 0f, rotation * Mathf.Rad2Deg), scale);
    _shadowMaterialProperties.SetColor("_Color", color);
    // Converts the mask to a layer index with log2, so a mask of 256 draws on layer 8. Rendering
    // is limited to the shadow camera.
    Graphics.DrawMesh(_shadowMesh, mat, _shadowMaterial, (int)Mathf.Log((int)shadowLayer, 2f), _shadowCamera, 0, _shadowMaterialProperties);
   }
  }

  void OnDestroy ()
  {
   if (_shadowCamera != null)
   {
    // Detaches the texture before the camera object is destroyed.
    _shadowCamera.targetTexture = null;
    Destroy(_shadowCamera.gameObject);
   }
   if (_shadowQuadObj != null)
   {
    Destroy(_shadowQuadObj);
   }
   if (_ownsRenderTexure && renderTexture != null)
   {
    renderTexture.Release();
   }
  }
 }
}
