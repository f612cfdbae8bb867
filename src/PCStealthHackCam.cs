using UnityEngine;
using System.Collections;

/// <summary>
/// The editor refresh also re-runs OnEnable/OnDisable, so camera targets are rebound outside play
/// mode too.
/// </summary>
[ExecuteInEditMode] // because we can't do without it when disabling a camera object, so why not keep it on
[RequireComponent(typeof(Camera))]
public class PCStealthHackCam : MonoBehaviour
{
    // === FIELDS ===

    // == INSPECTOR FIELDS ==
    public    Camera         agentCam;          // the camera used by the agent
    public    Camera         ceilingCam;        // the copy of the agent camera that renders a replacement shader on the ceiling
    public    RenderTexture  agentRT;           // the render texture assigned to the agent camera
    public    RenderTexture  hackerRT;          // the render texture assigned to the ceiling camera and to the main camera
    public    RenderTexture  bufferRT;          // a buffer RT to composite the agent view to the hacker one
    public    Shader         ceilingShader;     // the shader assigned to the ceiling camera
    public    Material       blitRenderMat;     // the material used for blitting
    public    Material       compositeRenderMat;// the material used for composition blitting

    // == PROTECTED MEMBERS ==
    protected Camera         m_camera;          // the camera to which this component is attached
    /// <summary>
    /// Screen size the render textures were last built for; updated after each rebuild.
    /// </summary>
    protected int            prevWidth;
    protected int            prevHeight;


    // === MONOBEHAVIOUR METHODS ===
    void Start()
    {
        m_camera = GetComponent<Camera>();

        prevWidth = Screen.width;
        prevHeight = Screen.height;

        InitCameras();
        CreateRT();
    }
    void OnDestroy()
    {
        DestroyRT();
    }
    void OnEnable()
    {
        if ( agentCam )
        {
            agentCam.targetTexture = agentRT;
        }
        if ( ceilingCam )
        {
            ceilingCam.targetTexture = hackerRT;
        }
    }
    void OnDisable()
    {
        if ( agentCam )
        {
            agentCam.targetTexture = null;
        }
    }
    void Update()
    {
    }
    void OnPostRender()
    {
        // Skips compositing while disabled or before the agent and hacker textures exist.
        if ( !enabled || !agentRT || !hackerRT ) { return; }

        // clear the buffers
        Graphics.SetRenderTarget( bufferRT );
        // Clears both colour and depth of the buffer to black before the two views are drawn into
        // it.
        GL.Clear( true, true, Color.black );

        // set the render target as the buffer RT
        Graphics.SetRenderTarget( bufferRT.colorBuffer, hackerRT.depthBuffer );

        // combine the two scenes
        Graphics.Blit( agentRT,  blitRenderMat      );   // render the agent camera target to the buffer
        // Order matters: the agent view goes down first and the hacker view is composited over it.
        Graphics.Blit( hackerRT, compositeRenderMat );   // render the hacker camera target to the buffer

        // reset the final render target
        RenderTexture.active = null;

        // finally render the resulting buffer as the main camera target
        Graphics.Blit( bufferRT, blitRenderMat );  
    }
    /// <summary>
    /// Waits for the end of the frame so the current frame finishes with the old textures before
    /// they are rebuilt.
    /// </summary>
    IEnumerator CoChangeResolution()
    {
        yield return new WaitForEndOfFrame();

        // Skips the rebuild if the component was disabled during the wait.
        if ( !enabled ) yield break;

        DestroyRT();
        CreateRT();

        prevWidth = Screen.width;
        prevHeight = Screen.height;
    }


    // === METHODS ===
    void CreateRT()
    {
        // ceilingCam is given bufferRT and then hackerRT, so it keeps hackerRT, the one created
        // last.
        CreateRT( ref agentRT,  ref agentCam );
        CreateRT( ref bufferRT, ref ceilingCam );
        CreateRT( ref hackerRT, ref ceilingCam );

        if ( m_camera )
        {
            m_camera.targetTexture = hackerRT;
        }
    }
    void CreateRT( ref RenderTexture RT, ref Camera cam )
    {
        // Screen sized with a 24-bit depth buffer; a 1920x1080 screen gives three 1920x1080
        // textures.
        RT = new RenderTexture( Screen.width, Screen.height, 24 );
        // Kept out of the hierarchy and not saved with the scene, so they are released here rather
        // than by scene unload.
        RT.hideFlags = HideFlags.HideAndDontSave;

        if ( cam )
        {
            cam.targetTexture = RT;
        }
    }
    void DestroyRT()
    {
        DestroyRT( ref agentRT,  ref agentCam );
        DestroyRT( ref hackerRT, ref ceilingCam );
        DestroyRT( ref bufferRT, ref ceilingCam );

        if ( m_camera )
        {
            m_camera.targetTexture = null;
        }
    }
    void DestroyRT( ref RenderTexture RT, ref Camera cam )
    {
        if ( RT != null )
        {
            RT.Release();
            RT = null;
        }

        if ( cam )
        {
            // RT is null by now, so the camera goes back to rendering to its default target.
            cam.targetTexture = RT;
        }
    }
    void InitCameras()
    {
        // The main and ceiling cameras take the agent camera's pose and lens so all three views
        // line up.
        CopyCam( agentCam, ref m_camera );
        CopyCam( agentCam, ref ceilingCam );

        // only the ceiling camera has it's replacement shader
        if ( ceilingCam && ceilingShader )
        {
            // With a tag given, only objects whose shaders carry a "Hacker" tag are drawn by this
            // camera.
            ceilingCam.SetReplacementShader( ceilingShader, "Hacker" );
        }
    }
    void CopyCam( Camera srcCam, ref Camera dstCam )
    {
        // Does nothing if either camera is missing.
        if ( srcCam == null || dstCam == null ) { return; }

        dstCam.transform.position    = srcCam.transform.position;
        dstCam.transform.rotation    = srcCam.transform.rotation;
        dstCam.transform.localScale  = Vector3.one;
        dstCam.nearClipPlane         = srcCam.nearClipPlane;
        dstCam.farClipPlane          = srcCam.farClipPlane;
        dstCam.fieldOfView           = srcCam.fieldOfView;
        dstCam.hdr                   = srcCam.hdr;
        dstCam.rect                  = srcCam.rect;
    }
}
