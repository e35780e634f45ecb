using UnityEngine;

namespace UnityTools
{
  public class FlyCamera : MonoBehaviour
  {
    public float mainSpeed = 10.0f; //regular speed
    public float shiftAdd = 50f; //multiplied by how long shift is held.  Basically running
    public float maxShift = 100.0f; //Maximum speed when holdin gshift
    public float rotateSpeed = 0.25f; //How sensitive it with mouse
    public float dragSpeed = 2f; //Movement of mouse
    public float scrollWheelSensitivity = 2f; //For the zoom wheel
    public bool rotateOnlyIfMousedown = true; //Right-click + mouse to rotate
    public bool movementStaysFlat = true; //Whether respect 3D vector direction, or just move flat on the same plane

    private Vector3 lastMouse = new Vector3(255, 255, 255); //kind of in the middle of the screen, rather than at the top (play) #shrug
    private float totalRun = 1.0f;

    // Update is called once per frame
    void Update()
    {
      // Reading the mouse once per frame keeps the rotation delta and the drag delta in agreement.
      Vector3 thisMouse = Input.mousePosition;

      // Resetting on the press frame gives a zero delta then, so the view doesn't jump by however
      // far the cursor moved while no button was held.
      if ( Input.GetMouseButtonDown( 1 ) || Input.GetMouseButtonDown( 2 ) )
      { 
        lastMouse = thisMouse;
      }
      
      Vector3 lastMouseEval = thisMouse - lastMouse;

      if ( !rotateOnlyIfMousedown || ( rotateOnlyIfMousedown && Input.GetMouseButton( 1 ) ) )
      {
        Vector3 p = lastMouseEval;
        // Vertical mouse motion pitches around x and horizontal motion yaws around y; y is negated
        // so moving the mouse up tilts the view up.
        p = new Vector3( -p.y * rotateSpeed, p.x * rotateSpeed, 0 );
        // Roll is forced to 0 each frame so the camera never banks.
        p = new Vector3( transform.eulerAngles.x + p.x, transform.eulerAngles.y + p.y, 0 );
        transform.eulerAngles = p;
      }

      Vector3 p_Velocity = GetBaseInput();
      
      if ( Input.GetKey( KeyCode.LeftShift ) )
      {
        totalRun += Time.deltaTime;
        // Speed grows with how long shift is held, e.g. one second held with shiftAdd 50 gives
        // about 2 * 50 = 100 per axis.
        p_Velocity = p_Velocity * totalRun * shiftAdd;
        // Each axis is clamped on its own, so a diagonal move can go faster than maxShift overall.
        p_Velocity.x = Mathf.Clamp( p_Velocity.x, -maxShift, maxShift );
        p_Velocity.y = Mathf.Clamp( p_Velocity.y, -maxShift, maxShift );
        p_Velocity.z = Mathf.Clamp( p_Velocity.z, -maxShift, maxShift );
      }
      else
      {
        // Halving each frame after shift is released brings totalRun back down to 1 within a few
        // frames, so the next sprint starts slow.
        totalRun = Mathf.Clamp( totalRun * 0.5f, 1f, 1000f );
        p_Velocity *= mainSpeed;
      }
      
      if ( Input.GetMouseButton( 2 ) )
      {
        Vector3 mouseMovement = lastMouseEval;
        // Subtracting the mouse delta makes the view follow the cursor as if the scene is grabbed
        // and dragged.
        p_Velocity -= mouseMovement * dragSpeed;
      }

      bool rightMousedOverMainWindow = 0 < thisMouse.x && thisMouse.x < Screen.width && 0 < thisMouse.y && thisMouse.y < Screen.height;
      // The scroll wheel only zooms while the cursor is inside the window and the left button is
      // up.
      if ( !Input.GetMouseButton( 0 ) & rightMousedOverMainWindow )
      {
        p_Velocity += Vector3.forward * ( Input.GetAxis("Mouse ScrollWheel") ) * scrollWheelSensitivity;
      }
      
      // Scaling by frame time keeps speed independent of frame rate; Translate moves in the
      // camera's local axes.
      p_Velocity = p_Velocity * Time.deltaTime;
      transform.Translate( p_Velocity );

      // This has to happen last so the next frame's delta is measured from this frame's position.
      lastMouse = thisMouse;
    }

    /// <summary>
    /// Opposite keys cancel to zero; a diagonal gives a vector of length above 1, so it moves
    /// faster.
    /// </summary>
    private Vector3 GetBaseInput()
    {
      Vector3 p_Velocity = new Vector3();
      if ( Input.GetKey( KeyCode.W ) )
      {
        p_Velocity += new Vector3( 0, 0 , 1 );
      }
      
      if ( Input.GetKey( KeyCode.S ) )
      {
        p_Velocity += new Vector3( 0, 0, -1 );
      }
      
      if ( Input.GetKey( KeyCode.A ) )
      {
        p_Velocity += new Vector3( -1, 0, 0 );
      }
      
      if ( Input.GetKey( KeyCode.D ) )
      {
        p_Velocity += new Vector3( 1, 0, 0 );
      }

      if ( Input.GetKey( KeyCode.Q ) )
      {
        p_Velocity += new Vector3( 0, -1, 0 );
      }
      
      if ( Input.GetKey( KeyCode.E ) )
      {
        p_Velocity += new Vector3( 0, 1, 0 );
      }

      return p_Velocity;
    }
  }
}
