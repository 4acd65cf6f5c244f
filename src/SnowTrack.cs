/*
 * Draws the player's snow trail as a world-space ring buffer of quads. InitTrackMesh allocates a
 * fixed mesh once. Each frame UpdateTrackGeometry adds a quad when the trackPoint child has moved
 * far enough and the rider is on the snow, overwriting the oldest quad once the buffer is full.
 * Update then draws the mesh on layer 8. Trail width follows speed, turning and how sideways the
 * board travels.
 */
using UnityEngine;

public class SnowTrack : MonoBehaviour {
	
	/// <summary>
	/// Number of quads kept: 400 vertices and 600 triangle indices.
	/// </summary>
	private const int MAX_NUM_CHUNKS = 100;
    
	private Mesh trackMesh;
	public Material trackMat;
	private Vector3 prevPos;
	private int nextVertexInChunk;
    private Vector3 refPos;
    private Vector3 refExtent;
    private bool inAir = true;
    private MoveController character;
    private Transform trackTr;

    void InitTrackMesh()
    {
        Mesh tBoardMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;

        Bounds tBox = tBoardMesh.bounds;
        // The reference point is the board's top centre in its local space. refExtent.x, 80% of
        // the board's z size, is the trail half-width before scaling.
        this.refPos = new Vector3(tBox.center.x, tBox.max.y, 0);
        this.refExtent = new Vector3(tBox.size.z * 0.8f, 0, 0);

        int tQuantityVertices = MAX_NUM_CHUNKS * 4;
        int tQuantityTriangles = tQuantityVertices * 3 / 2;
        this.trackTr = this.transform.Find("trackPoint");

        this.prevPos = this.trackTr.position;

        Vector3[] tVertices = new Vector3[tQuantityVertices];
        for (int i = 0; i < tVertices.Length; ++i)
            tVertices[i] = Vector3.zero;

        Vector2[] tUVs = new Vector2[tQuantityVertices];
		int tCounter = 0;
        // UVs come in vertex pairs that alternate u=0 and u=1, so each four-vertex quad spans the
        // texture in u, and v runs from one trail edge to the other.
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
        // Quad i uses vertices 4i to 4i+3 as the two triangles (0,1,2) and (1,3,2).
        while (tCounter < tTriangles.Length)
        {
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
        // Example: velocity 5 gives tNormSpeed 0.5 and a spacing of 0.5. Velocity 2 gives 0.8,
        // clamped to 0.6. Velocity 10 or more gives 0 and a spacing of 0.3.
        float tNormSpeed = Mathf.Clamp01(1 - this.character.info.velocity / 10);
        float tValBetween = Mathf.Clamp(tNormSpeed, 0.3f, 0.6f);

        if (Vector3.Distance(this.trackTr.position, this.prevPos) < tValBetween)
            return;

        Vector3 tPathVector = (this.trackTr.position - this.prevPos);
        Vector3 tPathDirection = Vector3.Normalize(tPathVector);
        Matrix4x4 tLocalToWorld = this.trackTr.localToWorldMatrix;
        // Horizontal vector perpendicular to the path, with length refExtent.x times the sine of
        // the angle between the path and up.
        Vector3 tExtent = Vector3.Cross(Vector3.up, tPathDirection) * this.refExtent.x;
        Vector3[] tTempPos = new Vector3[2];

        float tValSurface = (1f - Mathf.Abs(this.character.info.turn));

        // The trail is wider when turning little or moving slowly; the speed term never drops
        // below 0.1.
        float tExtentCoef = Mathf.Max(tValSurface, Mathf.Max(tNormSpeed, 0.1f));

        Vector3 tTempPoint = tLocalToWorld.MultiplyPoint3x4(this.refPos);
        tTempPoint.y += 1;

        // The first column of the matrix is the board's local x axis in world space.
        Vector3 tVectX = new Vector3(tLocalToWorld.m00, tLocalToWorld.m10, tLocalToWorld.m20);
        float tVelocity = Mathf.Abs(Vector3.Dot(tVectX, tPathDirection));
        // Sideways travel widens the trail: a dot of 0.5 gives 1, and a fully sideways board gives
        // 4.
        tVelocity = Mathf.Pow(tVelocity * 2, 2);

        float tTempExt = Mathf.Max(tExtentCoef, tVelocity);

        tTempPos[0] = tTempPoint + tExtent * tTempExt;
        tTempPos[1] = tTempPoint - tExtent * tTempExt;

        ushort tLayer = 1 << 8;
        RaycastHit[] tHits = new RaycastHit[2];
        for (int i = 0; i < 2; ++i)
        {
            // Edge points start one unit above the board and are dropped onto layer 8 by a
            // downward ray, then lifted 0.05 so the trail sits just above the ground.
            if (Physics.Raycast(tTempPos[i], -Vector3.up, out tHits[i], float.PositiveInfinity, tLayer))
            {
                tTempPos[i] = tHits[i].point;
                tTempPos[i].y += 0.05f;
            }
        }

        // Trail is laid only in the Land state, or in Micro with none of the trick, fall,
        // parachute, rock or small-jump flags set.
        var tCheckFly = (this.character.info.flyingState == MoveController.UpDown.Micro&&!this.character.info.parachuteOn&&!this.character.info.fallingOn&&!this.character.info.trickOn&&!this.character.info.canDoTrick & !this.character.info.terrainRocks&&!this.character.info.smallJump) || this.character.info.flyingState == MoveController.UpDown.Land;


        if (!tCheckFly) 
		{
			// prevPos is not advanced while airborne, and inAir makes the next quad start a new
			// strip.
			this.inAir = true;
			return;
		}
        
		this.prevPos = this.trackTr.position;

        Vector3[] tVertices = this.trackMesh.vertices;
        Vector3[] tNormals = this.trackMesh.normals;

        // tIndex is the last pair of the previous quad; when writing at 0 it wraps to the end of
        // the buffer.
        int tIndex = this.nextVertexInChunk - 2;
        if (this.nextVertexInChunk == 0)
            tIndex = tVertices.Length - 2;

        // On a connected quad the first pair copies the previous quad's end, so there is no seam.
        // After air time both pairs are the new points, which gives a zero-length quad, so no
        // strip bridges the gap.
        tVertices[this.nextVertexInChunk] = this.inAir ? tTempPos[0] : tVertices[tIndex];
        tVertices[this.nextVertexInChunk + 1] = this.inAir ? tTempPos[1] : tVertices[tIndex + 1];
        tVertices[this.nextVertexInChunk + 2] = tTempPos[0];
        tVertices[this.nextVertexInChunk + 3] = tTempPos[1];

        tNormals[this.nextVertexInChunk] = this.inAir ? tHits[0].normal : tNormals[tIndex];
        tNormals[this.nextVertexInChunk + 1] = this.inAir ? tHits[1].normal : tNormals[tIndex + 1];
        tNormals[this.nextVertexInChunk + 2] = tHits[0].normal;
        tNormals[this.nextVertexInChunk + 3] = tHits[1].normal;

        this.inAir = false;

        // Example: writing at 8 copies vertices 6 and 7 into 8 and 9 and moves on to 12; at 396 it
        // wraps to 0.
        this.nextVertexInChunk = (this.nextVertexInChunk + 4) % tVertices.Length;

        this.trackMesh.vertices = tVertices;
        this.trackMesh.normals = tNormals;
        this.trackMesh.RecalculateBounds();
	}

	private void Start ()
    {
		InitTrackMesh ();
        this.character = transform.root.GetComponent<MoveController>();
    }

	private void Update()
    {
		UpdateTrackGeometry ();
        // The identity matrix is used because the vertices are already in world space.
        Graphics.DrawMesh(this.trackMesh, Matrix4x4.identity, this.trackMat, 8);
    }
}
