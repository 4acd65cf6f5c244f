/*
 * Lays the snow trail behind an NPC racer with the same ring-buffer quad mesh as the player trail.
 * It keeps 200 quads and uses the object's own position as the track point. Start builds the mesh
 * and finds the NPCtracker on the root. Each Update adds a quad when the NPC has moved far enough
 * while on the surface, then draws the mesh on layer 8. The NPC's turn is an angle in degrees, so
 * its width term is worked out differently.
 */
using UnityEngine;

public class SnowTrackNPC : MonoBehaviour {
	
	/// <summary>
	/// 200 quads means 800 vertices and 1200 triangle indices.
	/// </summary>
	private const int MAX_NUM_CHUNKS = 200;
    
	private Mesh trackMesh;
	public Material trackMat;
	private Vector3 prevPos;
    private int nextVertexInChunk;
    private Vector3 refPos;
    private Vector3 refExtent;
    private bool inAir;

    private NPCtracker character;

    void InitTrackMesh()
    {
        Mesh tBoardMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;

        Bounds tBox = tBoardMesh.bounds;
        // Top centre of the board in local space; the half-width is 80% of the board's z size.
        this.refPos = new Vector3(tBox.center.x, tBox.max.y, 0);
        this.refExtent = new Vector3(tBox.size.z * 0.8f, 0, 0);

        int tQuantityVertices = MAX_NUM_CHUNKS * 4;
        int tQuantityTriangles = tQuantityVertices * 3 / 2;

        this.prevPos = this.transform.position;

        Vector3[] tVertices = new Vector3[tQuantityVertices];
        for (int i = 0; i < tVertices.Length; ++i)
            tVertices[i] = Vector3.zero;

        Vector2[] tUVs = new Vector2[tQuantityVertices];
        int tCounter = 0;
        // Pairs alternate u=0 and u=1, so each quad spans the texture in u, with v across the
        // trail.
        for (int i = 0; i < tUVs.Length - 1; i += 2)
        {
            if (tCounter % 2 == 0)
            {
                tUVs[i] = new Vector2(0, 0);
                tUVs[i + 1] = new Vector2(0, 1);
            }
            else
            {
                tUVs[i] = new Vector2(1, 0);
                tUVs[i + 1] = new Vector2(1, 1);
            }
            ++tCounter;
        }
        Vector3[] tNormals = new Vector3[tQuantityVertices];
        for (int i = 0; i < tNormals.Length; ++i)
            tNormals[i] = Vector3.up;

        int[] tTriangles = new int[tQuantityTriangles];
        tCounter = 0;
        int tQuaternonIndex = 0;
        while (tCounter < tTriangles.Length)
        {
            // Quad i uses vertices 4i to 4i+3 as the triangles (0,1,2) and (1,3,2).
            tTriangles[tCounter + 0] = tQuaternonIndex + 0;
            tTriangles[tCounter + 1] = tQuaternonIndex + 1;
            tTriangles[tCounter + 2] = tQuaternonIndex + 2;
            tTriangles[tCounter + 3] = tQuaternonIndex + 1;
            tTriangles[tCounter + 4] = tQuaternonIndex + 3;
            tTriangles[tCounter + 5] = tQuaternonIndex + 2;
            tCounter += 6;
            tQuaternonIndex += 4;
        }

        this.trackMesh = new Mesh();

        this.trackMesh.vertices = tVertices;
        this.trackMesh.uv = tUVs;
        this.trackMesh.normals = tNormals;
        this.trackMesh.triangles = tTriangles;
	}
	
	void UpdateTrackGeometry()
    {
        // Example: velocity 5 gives a spacing of 0.5; slower NPCs are clamped to 0.6, and velocity
        // 7 or more to 0.3.
        float tNormSpeed = Mathf.Clamp01(1 - this.character.velocity / 10);
        float tValBetween = Mathf.Clamp(tNormSpeed, 0.3f, 0.6f);

        if (Vector3.Distance(this.transform.position, this.prevPos) < tValBetween)
            return;

        Vector3 tPathVector = (this.transform.position - this.prevPos);
        Vector3 tPathDirection = Vector3.Normalize(tPathVector);
        Matrix4x4 tLocalToWorld = this.transform.localToWorldMatrix;
        Vector3 tExtent = Vector3.Cross(Vector3.up, tPathDirection) * this.refExtent.x;
        Vector3[] tTempPos = new Vector3[2];

        // Example: turn 350 becomes -10, its absolute value is 10, and InverseLerp over 0 to 35
        // gives about 0.29, so tValSurface is about 0.71. Turns of 35 degrees or more give 0.
        float tValSurface = (1f - Mathf.InverseLerp(0, 35f, Mathf.Abs(this.Get180Angel(this.character.turn))));

        float tExtentCoef = Mathf.Max(tValSurface, Mathf.Max(tNormSpeed, 0.1f));

        Vector3 tTempPoint = tLocalToWorld.MultiplyPoint3x4(this.refPos);
        tTempPoint.y += 1;

        Vector3 tVectX = new Vector3(tLocalToWorld.m00, tLocalToWorld.m10, tLocalToWorld.m20);
        float tVelocity = Mathf.Abs(Vector3.Dot(tVectX, tPathDirection));
        // The x axis of the NPC's transform against the path direction: sideways travel gives up
        // to 4, which widens the trail.
        tVelocity = Mathf.Pow(tVelocity * 2, 2);

        float tTempExt = Mathf.Max(tExtentCoef, tVelocity);

        tTempPos[0] = tTempPoint + tExtent * tTempExt;
        tTempPos[1] = tTempPoint - tExtent * tTempExt;

        int tLayer = 1 << 8;
        RaycastHit[] tHits = new RaycastHit[2];
        for (int i = 0; i < 2; ++i)
        {
            // Edges are dropped from one unit above the board onto layer 8 and sit 0.05 above the
            // hit point.
            if (Physics.Raycast(tTempPos[i], -Vector3.up, out tHits[i], float.PositiveInfinity, tLayer))
            {
                tTempPos[i] = tHits[i].point;
                tTempPos[i].y += 0.05f;
            }
        }
        
		// The NPC trail is laid only while the NPC is on the surface and not falling, jumping or
		// on terrain rock.
		var tCheckFly = (!this.character.fallingOn&&!this.character.jump&&!this.character.terrainRock&&this.character.onSurface);

        if (!tCheckFly) 
		{
			this.inAir = true;
			return;
		}
        
		this.prevPos = this.transform.position;

        Vector3[] tVertices = this.trackMesh.vertices;
        Vector3[] tNormals = this.trackMesh.normals;

        // Points at the end pair of the previous quad, wrapping to the buffer's end when writing
        // at 0.
        int tIndex = this.nextVertexInChunk - 2;
        if (this.nextVertexInChunk == 0) 
			tIndex = tVertices.Length - 2;
			
        // After air time both pairs take the new points, so the quad has zero length and the strip
        // restarts; otherwise the first pair copies the previous quad's end.
        tVertices[this.nextVertexInChunk] = this.inAir ? tTempPos[0] : tVertices[tIndex];
        tVertices[this.nextVertexInChunk + 1] = this.inAir ? tTempPos[1] : tVertices[tIndex + 1];
        tVertices[this.nextVertexInChunk + 2] = tTempPos[0];
        tVertices[this.nextVertexInChunk + 3] = tTempPos[1];

        tNormals[this.nextVertexInChunk] = this.inAir ? tHits[0].normal : tNormals[tIndex];
        tNormals[this.nextVertexInChunk + 1] = this.inAir ? tHits[1].normal : tNormals[tIndex + 1];
        tNormals[this.nextVertexInChunk + 2] = tHits[0].normal;
        tNormals[this.nextVertexInChunk + 3] = tHits[1].normal;

        this.inAir = false;

        // The write position advances by one quad and wraps from 796 to 0, overwriting the oldest
        // quad.
        this.nextVertexInChunk = (this.nextVertexInChunk + 4) % tVertices.Length;

        this.trackMesh.vertices = tVertices;
        this.trackMesh.normals = tNormals;
        this.trackMesh.RecalculateBounds();
	}

	private void Start ()
    {
		InitTrackMesh ();
        this.character = transform.root.GetComponent<NPCtracker>();
    }

	private void Update()
    {
		UpdateTrackGeometry ();
        // Vertices are already in world space, so the mesh is drawn with the identity matrix on
        // layer 8.
        Graphics.DrawMesh(this.trackMesh, Matrix4x4.identity, this.trackMat, 8);
    }
    
	private float Get180Angel(float angel)
    {
		// Maps angles above 180 to negative values, for example 270 to -90; angles at or below 180
		// pass through unchanged.
		if(angel > 180) angel -= 360;
		return angel;
	}
}
