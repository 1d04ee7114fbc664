/*
 * Builds flat meshes from the text of an SVG asset, one child GameObject per polygon, rect or path
 * tag. ImportData puts the text on one line, splits it at each '<' and hands each recognised tag
 * to polygonPoints, rectPoints or pathPoints, which return its outline as 2D points; path curves
 * are flattened through cubicBezier. The outline is triangulated by Triangulator, scaled into a
 * mesh whose UVs are the raw points, and given tangents by Solve. Shapes with the same fill colour
 * and opacity share one copy of mat, held in the materials list for one import. Each call starts
 * new lists and leaves removing earlier children to SVGLoaderCS.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

[ExecuteInEditMode]
public class SVGImporterCS : MonoBehaviour
{
	/// <summary>
	/// Number of points placed inside each cubic segment; 4 samples t = 0.2, 0.4, 0.6 and 0.8.
	/// </summary>
	public int curveSubdivisions = 4;
	/// <summary>
	/// Multiplies vertex positions only; the UVs keep the unscaled SVG coordinates.
	/// </summary>
	public float meshScale = 1.0f;

	/// <summary>
	/// Set as each child's localScale; the default (1, -1, -1) mirrors y and z.
	/// </summary>
	public Vector3 objScale = new Vector3(1, -1, -1);
	public Vector3 offsetVector;
	public Material mat;
	public Material defaultMat;
	/// <summary>
	/// When set, each child is placed at its mesh's bounds centre plus offsetVector instead of at
	/// offsetVector alone.
	/// </summary>
	public bool manuallyPlaced = false;

	public TextAsset asset;
	public bool combineMesh = false;

	/// <summary>
	/// Children made by the current import, handed to static batching when combineMesh is set.
	/// </summary>
	private List<GameObject> objects = new List<GameObject>();
	/// <summary>
	/// Materials made in this import, one per distinct fill colour, looked up by their _Color.
	/// </summary>
	private List<Material> materials = new List<Material>();
	private int nbMesh;

	//Color Converter
	HexConverterCS colorHexConv;
	HSBColor colorHsbConv;
	HSBColor hsb;

	public void ImportData () {
		nbMesh = 0;

		materials = new List<Material>();

		// The hex converter is made once and reused by later imports.
		if(colorHexConv == null){
			colorHexConv = new HexConverterCS();
		}

	    objects = new List<GameObject>();

		Debug.Log("SVG Loaded");

		//======================================================== handle line breaks for .net
		string svgText = asset.text;
		// Turns line breaks into spaces and strips tabs so each tag sits on one line, its words and
		// points still apart. Each doubled-space pass halves a run, so runs of up to four spaces end as one.
		svgText = svgText.Replace(" \n"," ");
		svgText = svgText.Replace("\n"," ");
		svgText = svgText.Replace("\t",string.Empty);
		svgText = svgText.Replace("  "," ");
		svgText = svgText.Replace("  "," ");

		//======================================================== find shapes
		string[] tempSplitted = svgText.Split('<');

		//======================================================== capture shapes in loop
		for(int i=0; i<(tempSplitted.Length-1);i++){
			// Each piece after a '<' starts with a tag name, so its first four letters pick the
			// parser and "poly" takes both polygon and polyline; pieces shorter than four
			// characters cannot hold a name and are skipped.
			if(tempSplitted[i].Length<4)continue;
			string shapeType = tempSplitted[i].Substring(0,4);
			Vector2[] p = null;
			switch(shapeType){

			case "poly":
				p = polygonPoints(tempSplitted[i]);
				break;

			case "rect":
				p = rectPoints(tempSplitted[i]);
				break;

			case "path":
				p = pathPoints(tempSplitted[i], curveSubdivisions);
				break;
			}
			// Unhandled tags and paths with no closing z give null and make no object.
			if(p == null)continue;


			//Transform script
			GameObject newGameObject = new GameObject();
			// The svg tag is what SVGLoaderCS looks for when it clears an earlier import.
			newGameObject.tag = "svg";
			// id= is three characters; the name runs from just after it to the next space.
			int nameIdenPos = tempSplitted[i].IndexOf("id=");
			if(nameIdenPos == -1) {
				newGameObject.name = "noname";
			}
			else{
				nameIdenPos+=3;
				newGameObject.name = tempSplitted[i].Substring(nameIdenPos).Split(" "[0])[0];
			}

			//Color
			// With no #rrggbb fill the shape takes SVG's default black; fill="none" is made
			// fully transparent below.
			int colorIdentifier = tempSplitted[i].IndexOf("fill=\"#")+7;
			// When fill="# is absent IndexOf gives -1, so the sum is 6 and the black default is
			// taken; otherwise the six characters after # are read.
			string diffColor = colorIdentifier == 6 ? "000000" : tempSplitted[i].Substring (colorIdentifier,6);
			Color color_shape = colorHexConv.HexToRGB(diffColor);
			float colorOpacity = 1.0f;
			int opacityIdentifier = tempSplitted[i].IndexOf("opacity=");
			if(opacityIdentifier != -1) {
				// Skips opacity=" so the whole value is read: "1", "0.5" and ".5" all parse.
				opacityIdentifier += 9;
				colorOpacity = float.Parse(tempSplitted[i].Substring(opacityIdentifier).Split("\""[0])[0], CultureInfo.InvariantCulture);
				color_shape.a = colorOpacity;
			}
			if(tempSplitted[i].IndexOf("fill=\"none\"") != -1)color_shape.a = 0f;

			// The triangle indices refer to positions in p, so p also fixes the vertex order of
			// the mesh.
			Triangulator tr = new Triangulator(p);
			int[] indices = tr.Triangulate("revert");

			Vector3[] vertices = new Vector3[p.Length];
			for (int j=0; j<p.Length; j++) {
				// z is 0 for every vertex, so the mesh lies flat in its local xy plane.
				vertices[j] = new Vector3 (meshScale*p[j].x, meshScale*p[j].y, 0);
			}

			Mesh msh = new Mesh ();
			msh.vertices = vertices;
			msh.triangles = indices;

			msh.RecalculateNormals ();
			msh.RecalculateBounds ();
			msh.uv = p;

			// Solve reads the mesh's normals and uv, so RecalculateNormals and the uv assignment
			// must come before it.
			msh = Solve(msh);
			msh.Optimize();

			msh.name = asset.name;
			newGameObject.transform.parent = transform;

			if(manuallyPlaced == true){
				newGameObject.transform.localPosition = Vector3.zero;

				// The child goes to the bounds centre with x negated plus offsetVector; a centre
				// of (10, 4, 0) and an offset of (1, 1, 0) give (-9, 5, 0).
				Vector3 tempCenter = msh.bounds.center;
				tempCenter.x *= -1;
				newGameObject.transform.localPosition = offsetVector + tempCenter;

			}else{
				// Every child sits at offsetVector, and its mesh keeps the SVG coordinates.
				newGameObject.transform.localPosition = Vector3.zero;
				newGameObject.transform.localPosition += offsetVector;

			}

			//New Mesh Object
			newGameObject.AddComponent<MeshFilter>().sharedMesh = msh;
			newGameObject.AddComponent<MeshRenderer>();

			// The first shape always gets a fresh copy of mat tinted with its colour.
			if(materials.Count == 0){
				Material tempMat = Instantiate(mat) as Material;
				tempMat.name = Random.Range(0,10).ToString();
				tempMat.SetColor("_Color", color_shape);
				newGameObject.renderer.sharedMaterial = tempMat;
				materials.Add(tempMat);
				hsb = HSBColor.FromColor(color_shape);
				hsb.b *= 0.36f;
				color_shape = HSBColor.ToColor(hsb);
			}else{

				// Emptying the material array lets the Length check below tell whether any stored
				// material matched.
				newGameObject.renderer.sharedMaterials = new Material[0];

				foreach (Material mats in materials) {
					Color materialcol = mats.GetColor("_Color");
					// Colours must match exactly in all four channels; a material is added only
					// when none matches, so each colour is stored once.
					if(materialcol.r == color_shape.r && materialcol.g == color_shape.g && materialcol.b == color_shape.b && materialcol.a == color_shape.a){
						newGameObject.renderer.sharedMaterial = mats;
					}
				}

				if(newGameObject.renderer.sharedMaterials.Length == 0){
					Material tempMat = Instantiate(mat) as Material;
					tempMat.name = Random.Range(0,10).ToString();
					tempMat.SetColor("_Color", color_shape);
					newGameObject.renderer.sharedMaterial = tempMat;
					materials.Add(tempMat);
					hsb = HSBColor.FromColor(color_shape);
					hsb.b *= 0.36f;
					color_shape = HSBColor.ToColor(hsb);
				}
			}

			newGameObject.transform.localScale = objScale;
			
			newGameObject.layer = LayerMask.NameToLayer("Plateau");

			objects.Add(newGameObject);

		}

		// Static batching uses this object as the root for the children built in this call.
		if(combineMesh == true){
			StaticBatchingUtility.Combine(objects.ToArray(), this.gameObject);
		}

	}


	/// <summary>
	/// Computes a tangent for each vertex from how the UVs change across each triangle. For every
	/// triangle the edge vectors are solved against the UV differences to get the directions in
	/// which u and v grow, and these are summed into tan1 and tan2 at its three corners. Because uv
	/// holds the unscaled xy points and z is 0, every triangle here gives sDir = (meshScale, 0, 0)
	/// and tDir = (0, meshScale, 0).
	/// </summary>
	public Mesh Solve(Mesh theMesh) {
				int vertexCount = theMesh.vertexCount;
				Vector3[] vertices = theMesh.vertices;
				Vector3[] normals = theMesh.normals;
				Vector2[] texcoords = theMesh.uv;
				int[] triangles = theMesh.triangles;
				int triangleCount = triangles.Length / 3;
				Vector4[] tangents = new Vector4[vertexCount];
				Vector3[] tan1 = new Vector3[vertexCount];
				Vector3[] tan2 = new Vector3[vertexCount];

				int tri = 0;

		for (int i = 0; i < (triangleCount); i++) {
						int i1 = triangles [tri];
						int i2 = triangles [tri + 1];
						int i3 = triangles [tri + 2];
		
						Vector3 v1 = vertices [i1];
						Vector3 v2 = vertices [i2];
						Vector3 v3 = vertices [i3];
		
						Vector2 w1 = texcoords [i1];
						Vector2 w2 = texcoords [i2];
						Vector2 w3 = texcoords [i3];
		
						float x1 = v2.x - v1.x;
						float x2 = v3.x - v1.x;
						float y1 = v2.y - v1.y;
						float y2 = v3.y - v1.y;
						float z1 = v2.z - v1.z;
						float z2 = v3.z - v1.z;
		
						float s1 = w2.x - w1.x;
						float s2 = w3.x - w1.x;
						float t1 = w2.y - w1.y;
						float t2 = w3.y - w1.y;

						// s1 * t2 - s2 * t1 is twice the signed area of the triangle in UV space.
						float r = 1.0f / (s1 * t2 - s2 * t1);
						Vector3 sDir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r,
							                   (t2 * z1 - t1 * z2) * r);
						Vector3 tDir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r,
							                   (s1 * z2 - s2 * z1) * r);

						tan1 [i1] += sDir;
						tan1 [i2] += sDir;
						tan1 [i3] += sDir;

						tan2 [i1] += tDir;
						tan2 [i2] += tDir;
						tan2 [i3] += tDir;

						tri += 3;
				}

				for (int i = 0; i < (vertexCount); ++i) {
						Vector3 n = normals [i];
						Vector3 t = tan1 [i];

						// OrthoNormalize normalizes n, removes from t its part along n, then
						// normalizes t.
						Vector3.OrthoNormalize (ref n, ref t);
						tangents [i].x = t.x;
						tangents [i].y = t.y;
						tangents [i].z = t.z;

						// w is -1 when n × t points away from the summed v direction, which marks
						// mirrored UVs.
						tangents [i].w = (Vector3.Dot (Vector3.Cross (n, t), tan2 [i]) < 0.0f) ? -1.0f : 1.0f;
				}

				theMesh.tangents = tangents;

				return theMesh;
		}

	/// <summary>
	/// Reads the points attribute of a polygon or polyline tag, which must close with /&gt;, and
	/// returns one point for each "x,y" pair.
	/// </summary>
	private	Vector2[] polygonPoints( string str){

		str = str.Replace("  ", " ");
		str = str.Replace("  ", " ");
		// points=" is eight characters, so temp1 lands on the first number; the cut at the quote
		// below drops whatever lies between the closing quote and />.
		int temp1 = str.IndexOf("points=")+8;
		int temp2 = str.IndexOf("/>")-1;
		string tempstr = str.Substring(temp1, temp2-temp1);
		tempstr = tempstr.Split("\""[0])[0];
		
		// Expects "x,y" pairs separated by single spaces. A space at either end is trimmed, so the
		// last pair is read whether or not the list ends with one.
		string[] points = tempstr.Trim().Split(" "[0]);
		
		// For example, points="0,0 10,0 10,10" gives (0,0), (10,0) and (10,10).
		Vector2[] p = new Vector2[points.Length];
		for(int i=0; i<(points.Length);i++){
			
			string[] xy = points[i].Split(","[0]);
			float tempX = float.Parse(xy[0], CultureInfo.InvariantCulture);
			float tempY = float.Parse(xy[1], CultureInfo.InvariantCulture);

			p[i] = new Vector2(tempX, tempY);
		}
		
		return p;
	}

	/// <summary>
	/// Returns a rect's four corners in the order (x, y), (x, y+h), (x+w, y+h), (x+w, y) and maps
	/// them through a matrix transform when the tag has one.
	/// </summary>
	private	Vector2[] rectPoints( string str){
		float tempw=0f, temph=0f, rx =0f, ry=0f;

		// " width=" with its quote is eight characters and " height=" nine, so each index lands on
		// the number itself; both attributes must be present.
		int inx = str.IndexOf(" width=")+8;
		string txtw = str.Substring(inx).Split("\""[0])[0];
		tempw = float.Parse(txtw, CultureInfo.InvariantCulture);
		
		int inh = str.IndexOf(" height=")+9;
		string txth = str.Substring(inh).Split("\""[0])[0];
		temph = float.Parse(txth, CultureInfo.InvariantCulture);

		Vector2[] p = new Vector2[4];

		// A missing x or y stays 0, as in SVG.
		int idnx = str.IndexOf("x=");
		if(idnx != -1){
			idnx+=3;
			string txtdnx = str.Substring(idnx).Split("\""[0])[0];
			rx = float.Parse(txtdnx, CultureInfo.InvariantCulture);
		}
			
		int idny1 = str.IndexOf("y=");
		if(idny1 != -1){
			idny1+=3;
			string txtdny1 = str.Substring(idny1).Split("\""[0])[0];
			ry = float.Parse(txtdny1, CultureInfo.InvariantCulture);
		}
			
		p[0] = new Vector2( rx, ry );
		p[1] = new Vector2( rx, ry + temph);
		p[2] = new Vector2( rx + tempw, ry + temph);
		p[3] = new Vector2( rx + tempw, ry);

		// Expects transform="matrix(a b c d e f)" with six numbers split by single spaces; each
		// corner maps to (a·x + c·y + e, b·x + d·y + f), so matrix(1 0 0 1 5 7) moves (0, 0) to
		// (5, 7).
		int idtransform = str.IndexOf("transform=");
		if(idtransform != -1){
			idtransform+=9;
			string txttransform = str.Substring(idtransform);
			// The numbers are the text between the first '(' and the next ')'.
			txttransform = txttransform.Split("("[0])[1];
			txttransform = txttransform.Split(")"[0])[0];
			string[] txtarray = txttransform.Split(" "[0]);
			float tran1 = float.Parse(txtarray[0], CultureInfo.InvariantCulture);
			float tran2 = float.Parse(txtarray[1], CultureInfo.InvariantCulture);
			float tran3 = float.Parse(txtarray[2], CultureInfo.InvariantCulture);
			float tran4 = float.Parse(txtarray[3], CultureInfo.InvariantCulture);
			float tran5 = float.Parse(txtarray[4], CultureInfo.InvariantCulture);
			float tran6 = float.Parse(txtarray[5], CultureInfo.InvariantCulture);

			p[0] = new Vector2( tran1*rx + tran3*ry + tran5, tran2*rx + tran4*ry + tran6);
			p[1] = new Vector2( tran1*rx + tran3*(ry + temph) + tran5, tran2*rx + tran4*(ry + temph) + tran6);
			p[2] = new Vector2( tran1*(rx + tempw) + tran3*(ry + temph) + tran5, tran2*(rx + tempw) + tran4*(ry + temph) + tran6);
			p[3] = new Vector2( tran1*(rx + tempw) + tran3*(ry) + tran5, tran2*(rx + tempw) + tran4*ry + tran6);

		}

		return p;
	}

	/// <summary>
	/// Flattens the first subpath of a path's d attribute, up to its first z, into a list of
	/// points, with tempx and tempy holding the current point. Each curve becomes cdiv sampled
	/// points plus its end point.
	/// </summary>
	private  Vector2[] pathPoints(string str, int cdiv) {
		float curvx=0f, curvy=0f, tempx=0f, tempy=0f;

		List<Vector2> varray = new List<Vector2> ();

		// Z is lowered so one search finds the end of the first subpath; a path with neither
		// letter gives null.
		str = str.Replace("Z", "z");

		// " d=" with its quote is four characters, so temp1 lands on the first command letter.
		int temp1 = str.IndexOf(" d=")+4;
		string tempstr = str.Substring(temp1);
		tempstr = tempstr.Split("\""[0])[0];
		
		int temp2 = tempstr.IndexOf("z");
		if(temp2 == -1)return null;
		tempstr = tempstr.Substring(0,temp2+1);
	
		// Spaces are removed, so numbers must be split by commas or minus signs; each minus gains
		// a comma before it, and "l5-3" becomes "l5,-3".
		tempstr = tempstr.Replace(" ", string.Empty);
		tempstr = tempstr.Replace("-", ",-");

		// Only these command letters are recognised.
		string[] query = {"M", "m" ,"l", "c", "s", "z", "L", "h", "v", "H", "V", "S", "C"};

		// Each pass finds where each command letter first occurs, takes the earliest as the
		// command and the text up to the next found letter as its numbers, then drops everything
		// through that letter. The loop ends when only the closing z is left.
		while(true){
			List<int> queryindex = new List<int>();
			string queryfull = string.Empty;
			for(int l=0; l<query.Length; l++){
				int tempindex = tempstr.IndexOf(query[l]);
				if(tempindex != -1){
					queryindex.Add(tempindex);
					queryfull += query[l];
				}
			}
			queryindex.Sort();

			if(queryindex.Count == 1)break;

			string curve = tempstr.Substring(queryindex[0], 1);
			// When a letter repeats, as in "l1,2l3,4c…", the next found letter is c, so coord
			// holds "1,2l3,4"; each case keeps only the part before its own letter, and the rest
			// is read on a later pass from tempstr.
			string coord = tempstr.Substring(queryindex[0]+1, queryindex[1]-queryindex[0]-1);
			tempstr = tempstr.Substring(queryindex[0]+1);
			
			switch(curve){

			// A path's opening moveto is absolute even when written m.
			case "m":
	       case "M":
				// A leading comma comes from a negative first number: "M-5,3" turns into "M,-5,3",
				// leaving ",-5,3".
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				curvx = float.Parse(coord.Split(","[0])[0], CultureInfo.InvariantCulture);
				curvy = float.Parse(coord.Split(","[0])[1], CultureInfo.InvariantCulture);
				tempx = curvx;
				tempy = curvy;
				varray.Add(new Vector2(curvx, curvy));			
				break;

			// Relative lineto: each x,y pair is added to the current point.
			case "l":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexl = coord.IndexOf("l");
				if(indexl != -1)coord = coord.Split("l"[0])[0];
				string[] xyl = coord.Split(","[0]);
				for(int j=0; j<xyl.Length; j+=2){
	                tempx = tempx + float.Parse(xyl[j], CultureInfo.InvariantCulture);
	                tempy = tempy + float.Parse(xyl[j+1], CultureInfo.InvariantCulture);
	                varray.Add (new Vector2(tempx, tempy));
				}
				break;

			// Relative cubic: both control points and the end are offsets from the segment's start
			// point, and each group of six numbers is one segment.
			case "c":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexc = coord.IndexOf("c");
				if(indexc != -1)coord = coord.Split("c"[0])[0];
				string[] xyc = coord.Split(","[0]);
				for(int j=0; j<xyc.Length; j+=6){
					Vector2 P1 = new Vector2(tempx,tempy);
					Vector2 P2 = new Vector2(tempx + float.Parse(xyc[j], CultureInfo.InvariantCulture), tempy + float.Parse(xyc[j+1], CultureInfo.InvariantCulture));
					Vector2 P3 = new Vector2(tempx + float.Parse(xyc[j+2], CultureInfo.InvariantCulture), tempy + float.Parse(xyc[j+3], CultureInfo.InvariantCulture));
					tempx = tempx + float.Parse(xyc[j+4], CultureInfo.InvariantCulture);
					tempy = tempy + float.Parse(xyc[j+5], CultureInfo.InvariantCulture);
					Vector2 P4 = new Vector2(tempx,tempy);
					Vector2[] cP = {P1, P2, P3, P4};
					// cubicBezier gives only interior points, so P4 is added after them.
					Vector2[] bezier = cubicBezier(cP,cdiv);
					if(bezier != null){
						foreach (Vector2 eachPoint in bezier) {
							varray.Add(eachPoint);
						}
					}
					varray.Add (P4);
				}
				break;

			// Absolute lineto: each pair becomes the new current point.
			case "L":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexL = coord.IndexOf("L");
				if(indexL != -1)coord = coord.Split("L"[0])[0];
				string[] xyL = coord.Split(","[0]);
				for(int j=0; j<xyL.Length; j+=2){
					tempx = float.Parse(xyL[j], CultureInfo.InvariantCulture);
					tempy = float.Parse(xyL[j+1], CultureInfo.InvariantCulture);
					varray.Add (new Vector2(tempx, tempy));
				}
				break;
				
			// Relative vertical line: only y moves, by each number in turn.
			case "v":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexv = coord.IndexOf("v");
				if(indexv != -1)coord = coord.Split("v"[0])[0];
				string[] xyv = coord.Split(","[0]);
				for(int j=0; j<xyv.Length; j++){
					tempy = tempy + float.Parse(xyv[j], CultureInfo.InvariantCulture);
					varray.Add (new Vector2(tempx, tempy));
				}
				break;

			// Absolute vertical line: y is set and x kept.
			case "V":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexV = coord.IndexOf("V");
				if(indexV != -1)coord = coord.Split("V"[0])[0];
				string[] xyV = coord.Split(","[0]);
				for(int j=0; j<xyV.Length; j++){
					tempy = float.Parse(xyV[j], CultureInfo.InvariantCulture);
					varray.Add (new Vector2(tempx, tempy));
				}
				break;

			// Relative horizontal line: only x moves, by each number in turn.
			case "h":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexh = coord.IndexOf("h");
				if(indexh != -1)coord = coord.Split("h"[0])[0];
				string[] xyh = coord.Split(","[0]);
				for(int j=0; j<xyh.Length; j++){
					tempx = tempx + float.Parse(xyh[j], CultureInfo.InvariantCulture);
					varray.Add (new Vector2(tempx, tempy));
				}
				break;
				
			// Absolute horizontal line: x is set and y kept.
			case "H":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexH = coord.IndexOf("H");
				if(indexH != -1)coord = coord.Split("H"[0])[0];
				string[] xyH = coord.Split(","[0]);
				for(int j=0; j<xyH.Length; j++){
					tempx = float.Parse(xyH[j], CultureInfo.InvariantCulture);
					varray.Add (new Vector2(tempx, tempy));
				}
				break;

			// Absolute smooth curve kept only as its end point; the control pair in each group of
			// four is skipped.
			case "S":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexS = coord.IndexOf("S");
				if(indexS != -1)coord = coord.Split("S"[0])[0];
				string[] xyS = coord.Split(","[0]);
				for(int j=0; j<xyS.Length; j+=4){
					tempx = float.Parse(xyS[j+2], CultureInfo.InvariantCulture);
					tempy = float.Parse(xyS[j+3], CultureInfo.InvariantCulture);
					varray.Add (new Vector2(tempx, tempy));
				}
				break;

			// Relative smooth curve, kept as its end point as S is: from (10,10), "s5,5,0,10" adds
			// (10,20).
			case "s":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				string[] xys = coord.Split(","[0]);
				for(int j=0; j<xys.Length; j+=4){
					tempx = tempx + float.Parse(xys[j+2], CultureInfo.InvariantCulture);
					tempy = tempy + float.Parse(xys[j+3], CultureInfo.InvariantCulture);
					varray.Add (new Vector2(tempx, tempy));
				}
				break;

			// Absolute cubic: P1 is the current point before the segment and the other three come
			// from each group of six numbers.
			case "C":
				if(coord.Substring(0,1) == ","){
					coord = coord.Substring(1);
				}
				int indexC = coord.IndexOf("C");
				if(indexC != -1)coord = coord.Split("C"[0])[0];
				string[] xyCC = coord.Split(","[0]);
				for(int j=0; j<xyCC.Length; j+=6){
					Vector2 P1 = new Vector2(tempx,tempy);
					Vector2 P2 = new Vector2(float.Parse(xyCC[j], CultureInfo.InvariantCulture), float.Parse(xyCC[j+1], CultureInfo.InvariantCulture));
					Vector2 P3 = new Vector2(float.Parse(xyCC[j+2], CultureInfo.InvariantCulture), float.Parse(xyCC[j+3], CultureInfo.InvariantCulture));
					tempx = float.Parse(xyCC[j+4], CultureInfo.InvariantCulture);
					tempy = float.Parse(xyCC[j+5], CultureInfo.InvariantCulture);
					Vector2 P4 = new Vector2(tempx,tempy);
					Vector2[] cP = {P1, P2, P3, P4};
					Vector2[] bezier = cubicBezier(cP,cdiv);
					if(bezier != null){
						foreach (Vector2 eachPoint in bezier) {
							varray.Add(eachPoint);
						}
					}
					varray.Add (P4);
				}
				break;

			}

	

		}

		// Keeps the first point, then each later point lying more than 0.01 from the point after
		// it, wrapping round to the first; so (0,0), (10,0), (0,0) gives (0,0), (10,0).
		List<Vector2> varraynew = new List<Vector2> ();
		varraynew.Add(varray[0]);
		for(int Count=varray.Count, i=1; i<Count;i++){
			if(Vector2.Distance(varray[i], varray[(i+1)%Count])>0.01){
				varraynew.Add(varray[i]);
			}
		}

		return varraynew.ToArray ();
	}

	/// <summary>
	/// Samples nsub points strictly inside the cubic by repeated linear interpolation; with nsub 4,
	/// t runs 0.2, 0.4, 0.6, 0.8, neither end point is returned, and nsub 0 gives an empty array.
	/// </summary>
	Vector2[] cubicBezier( Vector2[] cPoints, int nsub){
		List<Vector2> ArrayV = new List<Vector2> ();

		Vector2 b, c, d, e, f, g;
		for(int i=1; i<(nsub+1); i++){
			float t = i*1f/(nsub+1f);
			c = cPoints[0]*(1f-t)+cPoints[1]*t;
			d = cPoints[1]*(1f-t)+cPoints[2]*t;
			e = cPoints[2]*(1f-t)+cPoints[3]*t;
			f = c*(1f-t)+d*t;
			g = d*(1f-t)+e*t;
			b = f*(1f-t)+g*t;
			ArrayV.Add(b);
		}
		return ArrayV.ToArray ();
	}

}
