/*
 * Swaps the mesh shown on the current car for another mesh from CarMeshes, stepping through only
 * those meshes whose names contain the car's name. ChangeColor takes the car from the
 * car-selection screen's per-user choice, or in gameplay from the player car. It collects the
 * MeshFilters of the car's high, low and medium children and writes the chosen mesh into each one
 * found. The filtered list and index are cached for one car transform and rebuilt when another car
 * arrives. The mesh is stored per input user only for cars with all three filters.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI;
using UnityEngine;

public class ChangeCarMeshDebug : MonoBehaviour
{
    public Dictionary<IInputUser,Mesh> UserMeshSelected = new Dictionary<IInputUser, Mesh>();
    public Dictionary<Mesh, string> P1MeshSelected = new Dictionary<Mesh, string>();
    public Dictionary<Mesh, string> P2MeshSelected = new Dictionary<Mesh, string>();
    public Dictionary<Mesh, string> P3eshSelected = new Dictionary<Mesh, string>();
    public Dictionary<Mesh, string> P4MeshSelected = new Dictionary<Mesh, string>();

    [Tooltip("Meshes referenced here must have the name of the car somewhere in its name. Ex: 'meshdynamitelow'")]
    public List<Mesh> CarMeshes; 

    /// <summary>
    /// Holds the single live instance. A later copy destroys its whole GameObject in Start, and
    /// OnDestroy clears this field only when this copy owns it.
    /// </summary>
    public static ChangeCarMeshDebug Instance;
    private int meshIndex;

    private List<Mesh> _specificCarMeshes;
    private Transform _lastCarTransform;

    void Start()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

	public void ChangeColor( IInputUser user, bool up, string meshName = "")
	{
        MeshFilter lowMeshFilter = null;
        MeshFilter medMeshFilter = null;
        MeshFilter highMeshFilter = null;

	    Transform car;

	    // A missing high child or a user absent from the selection dictionary throws here; the
	    // exception is logged and the call ends without changes.
	    try
	    {
	        if (UIStateManager.IsStateActive("CAR_SELECTION"))
	        {
	            car = Branevia.HorizonChase.NewUI.ViewModel.CarSelectionViewModel.LastCarSelectedDictionary[user].transform;
	        } else
	        {
	            car = RRApplication.Instance.Game.PlayerCar.PlayerView.ModelTransform;
	        }

	        var gameplayMeshHigh = car.Find("root/sub_root/high");
	        highMeshFilter = gameplayMeshHigh.GetComponent<MeshFilter>();

	        var gameplayMeshLow = car.Find("root/sub_root/low");
	        if (gameplayMeshLow != null)
	        {
	            lowMeshFilter = gameplayMeshLow.GetComponent<MeshFilter>();
	        }
	        var gameplayMeshMed = car.Find("root/sub_root/med");
	        if (gameplayMeshMed != null)
	        {
	            medMeshFilter = gameplayMeshMed.GetComponent<MeshFilter>();
	        } else
	        {
	            gameplayMeshMed = car.Find("root/sub_root/medium");
	            if (gameplayMeshMed != null)
	            {
	                medMeshFilter = gameplayMeshMed.GetComponent<MeshFilter>();
	            }
	        }
	    }
	    catch (System.Exception exp)
	    {
            Debug.Log(exp.Message);
	        return;
	    }

        //-- search for the car meshes that are possible for the current car
	    if ( _specificCarMeshes == null || _lastCarTransform != car )
	    {
	        _lastCarTransform = car;
            meshIndex = 0;

            // Cuts the name at the first bracket, so a car named "dynamite(Clone)" matches meshes
            // such as "meshdynamitelow".
            string carName = car.name.Split('(')[0].Trim();
            _specificCarMeshes = new List<Mesh>();
            foreach ( Mesh m in CarMeshes )
            {
                if (m != null && m.name.Contains(carName))
                {
                    _specificCarMeshes.Add(m);
                }
            }
	    }

        if (_specificCarMeshes.Count <= 0) return;

	    // The index moves before it is used. After a car change resets it to 0, the first up call
	    // shows the second mesh. With 3 meshes, up from 2 wraps to 0 and down from 0 wraps to 2.
	    if ( up )
	    {
	        meshIndex++;

	        if ( meshIndex >= _specificCarMeshes.Count )
	        {
	            meshIndex = 0;
	        }
	    } else
	    {
	        meshIndex--;

	        if ( meshIndex < 0 )
	        {
	            meshIndex = _specificCarMeshes.Count - 1;
	        }

	    }

	    Mesh mesh = _specificCarMeshes[meshIndex];
        // A non-empty meshName overrides the stepped mesh when it contains a candidate's name,
        // though the index has already moved.
        if (meshName != string.Empty)
        {
            Mesh newMesh = FindMesh(meshName);
            if( newMesh != null )
            {
                mesh = newMesh;
            }
        }

        if ( lowMeshFilter != null )
        {
            lowMeshFilter.mesh = mesh;
        }
	    if ( medMeshFilter != null )
	    {
	        medMeshFilter.mesh = mesh;
	    }
	    if ( highMeshFilter != null )
	    {
	        highMeshFilter.mesh = mesh;
	    }

        // Unity's bool conversion makes missing filters false, so the per-user record is kept only
        // when low, medium and high all exist.
        if (!lowMeshFilter || !medMeshFilter || !highMeshFilter) return;

        if (!UserMeshSelected.ContainsKey(user))
        {

            UserMeshSelected.Add(user, mesh);
        }
        else
        {
            UserMeshSelected[user] = mesh;
        }
    }

    /// <summary>
    /// Returns the first candidate whose name appears inside the given string rather than an exact
    /// match, so list order decides between overlapping names.
    /// </summary>
    private Mesh FindMesh(string name)
    {
        foreach ( Mesh mesh in _specificCarMeshes )
        {
            if (name.Contains(mesh.name))
            {
                return mesh;
            }
        }

        return null;
    }
}
