/*
 * Builds a routable graph from a line shapefile and finds routes through it by growing a set of
 * settled nodes from the start node. openShapefile opens the shapes and an optional attribute
 * table. loadShape then writes a binary .nwk node/link file and an .ndx spatial index when the
 * .nwk file is missing, and reads the nodes and links back into fixed arrays. Each geometry
 * becomes one link whose end points merge into shared nodes. The route methods reset the labels,
 * repeat extractMinimum, addSettled and relaxNeighbours, and then populateRoute follows prevNode
 * back to fill routeLinks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using GarsaLix;

namespace valneza
{
    public class Network
    {
        private int linkCounter = 0;
        private int settledCounter = 0;
        private int unsettledCounter = 0;
        private int nodeCounter = 0;
        /// <summary>
        /// Two end points merge into one node when their X values and their Y values each differ by
        /// at most this value.
        /// </summary>
        private double snapTolerance = 0.00003125;
        private string nameField = "";
        private string cost12Field = "";
        private string cost21Field = "";
        private string matchField = "";
        private string matchValue = "";
        private bool checkMatch = false;
        private bool unMatchFlag = false;
        /// <summary>
        /// 0 weighs links by Length and applies the match check. Any other value uses Cost12 when
        /// leaving a link at Node1 and Cost21 when leaving it at Node2.
        /// </summary>
        private int calculationType = 0; // shortest/least cost etc.
        private ShapeVectorSource shapeSource;
        private SpatialIndex spatialIndex;
        private BinaryWriter sdxWriter;
        private BinaryReader sdxReader;
        private FileStream sdxStream;

        private DBFAttrTable dbfTable;

        /// <summary>
        /// Both arrays have arraySize slots and are filled from index 0 by nodeCounter and
        /// linkCounter. A node's ID always equals its slot, and a link built here gets its slot as
        /// its ID.
        /// </summary>
        private NetworkLink[] linkList;
        private NetworkNode[] nodeList;
        private List<string> matchList;

        private BinaryWriter nwkWriter;
        private BinaryReader nwkReader;

        private int fromNode;
        private int toNode;

        private int arraySize;
        /// <summary>
        /// The settled and unsettled sets are arrays of up to 100000 entries. Their used length is
        /// settledCounter and unsettledCounter, and they are searched linearly.
        /// </summary>
        private NetworkSettled[] settledNodes;
        private NetworkSettled[] unSettled;
        /// <summary>
        /// Holds the links of the last calculated route, in order from the start toward the end.
        /// </summary>
        public List<NetworkLink> routeLinks;
        private ShapeVectorSource routeShp;
        private ShapeVectorSource polyShp;
        private DBFAttrTable routeDbf;

        private GSRectangle calcRect;

        private bool dbfExists = false;

        public int sessionID = 0;

        /// <summary>
        /// calcShortestRoute clears this so that addSettled takes matchValue again from the first
        /// link the new search crosses.
        /// </summary>
        private bool firstLinkFlag = false;

        public Network()
        {
            sessionID = 0;
            arraySize = 1000000;
            calcRect = new GSRectangle();
            shapeSource = new ShapeVectorSource();
            routeShp = new ShapeVectorSource();
            polyShp = new ShapeVectorSource();
            routeDbf = new DBFAttrTable();
            dbfTable = new DBFAttrTable();
            nodeList = new NetworkNode[arraySize];
            linkList = new NetworkLink[arraySize];
            settledNodes = new NetworkSettled[100000];
            unSettled = new NetworkSettled[100000];
            matchList = new List<string>();
            this.spatialIndex = new SpatialIndex();
        }


        /// <summary>
        /// Only the counters are reset. Old objects stay in their slots until new nodes and links
        /// overwrite them.
        /// </summary>
        public void Clear()
        {
            linkCounter = 0;
            nodeCounter = 0;
        }
        public int NodeCount
        {
            get
            {
                return nodeCounter;
            }
        }

        public int LinkCount
        {
            get
            {
                return linkCounter;
            }
        }

        public NetworkLink Links(int index)
        {
            return linkList[index];
        }
        public NetworkNode Nodes(int index)
        {
            return nodeList[index];
        }

        public void addLink(NetworkLink link)
        {
            linkList[linkCounter++] = link;
        }

        /// <summary>
        /// With checkdup set, the first existing node within snapTolerance on both axes is
        /// returned, so lines that share an end point share a node. For example, with a tolerance
        /// of 0.00003125, a point at (1.00002, 2) reuses a node at (1, 2), but (1.00004, 2) gets a
        /// new one. In every other case the node takes the next free index as its ID.
        /// </summary>
        public int addNode(int linkid, NetworkNode node, bool checkdup)
        {
            if (checkdup)
            {
                for (int i = 0; i < nodeCounter; i++)
                {
                    if (Math.Abs(node.X - nodeList[i].X) <= snapTolerance && Math.Abs(node.Y - nodeList[i].Y) <= snapTolerance)
                    {
                        return i;
                    }

                }
            }
            node.ID = nodeCounter;
            nodeList[nodeCounter++] = node;
            return node.ID;
        }

        public bool openShapefile(string shapefile, string cost12field, string cost21field, string matchfield, string namefield)
        {
            Clear();
            nameField = namefield;
            cost12Field = cost12field;
            cost21Field = cost21field;
            // A non-empty match field turns match checking on. calcShortestRoute later sets it
            // again from its own argument.
            if (matchfield.Length > 0)
            {
                matchField = matchfield;
                checkMatch = true;
            }
            else
            {
                checkMatch = false;
            }
            // Returns false only when the shapefile itself fails to open. A missing .dbf only
            // means link costs fall back to length.
            if (!shapeSource.OpenFile(shapefile))
            {
                return false;
            }

            // Replaces the last three characters of the path, so the path must end in a
            // three-letter extension.
            string dbfname = shapefile.Substring(0, shapefile.Length - 3) + "dbf";
            if (File.Exists(dbfname))
            {
                dbfTable.Open("", dbfname);
                dbfExists = true;
            }
            else
            {
                dbfExists = false;
            }
            loadShape(shapefile);
            return true;
        }

        /// <summary>
        /// The network is always read back from the .nwk file, so a network built just now loads
        /// the same way as one built earlier.
        /// </summary>
        private void loadShape(String shapefile)
        {
            Clear();
            String nwk = shapefile.Substring(0, shapefile.Length - 3) + "nwk";

            if (!File.Exists(nwk))
            {
                buildShapeNWK(nwk);
            }
            loadShapeNwk(nwk);
        }

        private void loadShapeNwk(String nwk)
        {
            Clear();

            // The file holds a node count and that many nodes, then a link count and that many
            // links, in the order buildShapeNWK writes them.
            FileStream nwkStream = new FileStream(nwk, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);

            this.nwkReader = new BinaryReader(nwkStream);

            // Removing four characters drops ".nwk" with its dot, which gives the matching .ndx
            // path.
            String ndx = nwk.Substring(0, nwk.Length - 4) + ".ndx";

            sdxStream = new FileStream(ndx, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            sdxReader = new BinaryReader(sdxStream);
            spatialIndex = new SpatialIndex();
            spatialIndex.openIndex(sdxReader, this.shapeSource.BoundingBox);

            nodeCounter = 0;
            linkCounter = 0;
            int count = this.nwkReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                NetworkNode n = new NetworkNode();
                n.loadFromStream(nwkReader);
                // Nodes were already merged when the file was built, so no duplicate check is
                // made. addNode numbers them in file order, which matches their saved IDs.
                addNode(-1, n, false);
            }

            count = this.nwkReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                NetworkLink l = new NetworkLink();
                l.loadFromStream(nwkReader);
                this.addLink(l);
            }
            // Only the network stream is closed here. The index reader stays open for the spatial
            // index until closeNetwork.
            nwkStream.Close();
        }


        public void closeNetwork()
        {
            this.shapeSource.Close();
            this.nwkReader.Close();
            if (this.nwkWriter != null)
            {
                this.nwkWriter.Close();
            }
            // sdxWriter is only set when the files were built in this session. When existing files
            // were loaded, its Close throws, and the empty catch absorbs that after sdxReader has
            // closed.
            try
            {
                sdxReader.Close();
                sdxWriter.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the network file and spatial index. Any exception is logged and the partial network
        /// file removed, so the following loadShapeNwk fails to open it and the next open builds it.
        /// </summary>
        private void buildShapeNWK(String nwk)
        {
            try
            {
                FileStream nwkStream = new FileStream(nwk, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                nwkWriter = new BinaryWriter(nwkStream);

                String ndx = nwk.Substring(0, nwk.Length - 4) + ".ndx";

                sdxStream = new FileStream(ndx, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                sdxWriter = new BinaryWriter(sdxStream);
                spatialIndex = new SpatialIndex();
                spatialIndex.createNewIndex(sdxWriter, shapeSource.BoundingBox);
                sdxStream.Flush();
                sdxStream.Close();

                // The index file is first created and flushed through a write-only stream. It is
                // then reopened with a reader and a writer on one stream, and the index is created
                // again on that writer before any features are indexed.
                sdxStream = new FileStream(ndx, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                sdxReader = new BinaryReader(sdxStream);
                sdxWriter = new BinaryWriter(sdxStream);

                spatialIndex.createNewIndex(sdxWriter, shapeSource.BoundingBox);
                // This first pass turns every geometry of every feature into links and merged
                // nodes. Nodes are indexed only after all of them exist.
                for (int i = 0; i < this.shapeSource.TotalFeatureCount; i++)
                {
                    Feature f = shapeSource.getFeature(i, true);
                    writeNwkFeature(f);
                }


                // Each node is saved and then indexed under its array index as a zero-size
                // rectangle at its own position.
                nwkWriter.Write(nodeCounter);
                for (int i = 0; i < nodeCounter; i++)
                {
                    Nodes(i).saveToStream(nwkWriter);
                    GSRectangle r = new GSRectangle(nodeList[i].X, nodeList[i].Y, nodeList[i].X, nodeList[i].Y);
                    spatialIndex.indexFeature(i, r);
                }

                nwkWriter.Write(linkCounter);
                for (int i = 0; i < linkCounter; i++)
                {
                    Links(i).saveToStream(nwkWriter);
                }

                nwkStream.Flush();
                nwkStream.Close();
            }
            catch (System.Exception e)
            {
                GARLERALogger.LogError("Network.buildShapeNWK", e, nwk);
                if (nwkWriter != null)
                {
                    nwkWriter.Close();
                }
                File.Delete(nwk);
            }
        }
        /// <summary>
        /// Each geometry becomes one link from its first coordinate to its last, so inner vertices
        /// count only toward Length. Both end nodes record the link's ID.
        /// </summary>
        private void writeNwkFeature(Feature feature)
        {

            for (int i = 0; i < feature.Geometries.Count; i++)
            {

                NetworkLink link = new NetworkLink();
                // The ID is read before linkCounter is incremented, so it equals the slot the link
                // is stored in.
                link.ID = linkCounter;
                Geometry g = feature.Geometries.Items(i);


                NetworkNode node = new NetworkNode();
                node.X = g.X(0);
                node.Y = g.Y(0);
                link.Node1ID = addNode(link.ID, node, true);
                Nodes(link.Node1ID).addLinkID(link.ID);


                node = new NetworkNode();
                node.X = g.X(g.CoordinateCount - 1);
                node.Y = g.Y(g.CoordinateCount - 1);
                link.Node2ID = addNode(link.ID, node, true);
                link.Length = g.calcLength();
                Nodes(link.Node2ID).addLinkID(link.ID);

                if (dbfExists)
                {
                    try
                    {
                        // The feature's own record, so every geometry of the feature gets its attributes.
                        dbfTable.gotoRecord(feature.FeatureID - 1);
                        link.LinkName = Convert.ToString(dbfTable.getFieldValue(nameField));
                        link.Cost12 = Convert.ToDouble(dbfTable.getFieldValue(cost12Field));
                        link.Cost21 = Convert.ToDouble(dbfTable.getFieldValue(cost21Field));
                        if (checkMatch)
                        {
                            link.MatchValue = Convert.ToString(dbfTable.getFieldValue(matchField));
                        }
                    }
                    catch (Exception)
                    {
                        link.Cost12 = link.Length;
                        link.Cost21 = link.Length;
                    }
                }
                else
                {
                    // Without an attribute table, the cost is the link length in both directions.
                    link.Cost12 = link.Length;
                    link.Cost21 = link.Length;
                }

                linkList[linkCounter++] = link;
            }
        }
        
        public int snapToLink(double x, double y, ref double xp, ref double yp)
        {

            return getClosestLink(x, y, ref xp, ref yp);
        }

        /// <summary>
        /// Asks the shape source for the nearest feature, then measures the perpendicular distance
        /// to each of its geometries. The foot point of the closest geometry is returned through xp
        /// and yp, and they stay unchanged if no geometry is measured. The return value is the
        /// feature index, which equals a link ID only when each feature has exactly one geometry.
        /// </summary>
        public int getClosestLink(double x, double y, ref double xp, ref double yp)
        {

            double mindist = 9e99;
            int segment = -1;

            int featid = shapeSource.getClosestFeature(x, y);
            Feature f = shapeSource.getFeature(featid, true);
            for (int i = 0; i < f.Geometries.Count; i++)
            {
                double tx = 0, ty = 0;
                double dist = f.Geometries.Items(i).minimumPerpendicular(x, y, ref segment, ref tx, ref ty);
                if (dist < mindist)
                {
                    mindist = dist;
                    xp = tx;
                    yp = ty;
                }

            }


            return featid;
        }

        /// <summary>
        /// Routes from Node1 of fromlink to Node1 of tolink. Either end link is then added if the
        /// search did not already cross it, so the route includes both links.
        /// </summary>
        public int calcShortestRouteFromLinks(int fromlink,int tolink, string matchfield)
        {
            int c = calcShortestRoute(Links(fromlink).Node1ID, Links(tolink).Node1ID, matchfield);

            if (IsValidRoute)
            {
                if (!isLinkOnRoute(fromlink))
                {
                    routeLinks.Insert(0, Links(fromlink));
                }
                if (!isLinkOnRoute(tolink))
                {
                    routeLinks.Add(Links(tolink));
                }
            }
            return c;
        }

        /// <summary>
        /// Scans routeLinks by link ID, so a route must have been calculated first.
        /// </summary>
        public bool isLinkOnRoute(int link)
        {
            for (int i = 0; i < routeLinks.Count; i++)
            {
                if (routeLinks[i].ID == link)
                {
                    return true;
                }
            }
            return false;
        }

        public Geometry getLinkDynamicSegment(int link, GSPoint p)
        {
            if (!isLinkOnRoute(link))
            {
                return null;
            }

            Feature f = shapeSource.getFeature(link, false);
            
            return null;
        }

        /// <summary>
        /// Weights links by Length. A non-empty matchfield turns match checking on for this search
        /// only.
        /// </summary>
        public int calcShortestRoute(int fromnode, int tonode, string matchfield)
        {
            calculationType = 0;
            matchField = matchfield;
            if (matchField.Length > 0)
            {
                checkMatch = true;
            }
            else
            {
                checkMatch = false;
            }
            firstLinkFlag = false;
            return doCalculate(fromnode, tonode);
        }

        /// <summary>
        /// Weights each link by Cost12 or Cost21, depending on the end it is left from. No match
        /// check is made.
        /// </summary>
        public int calcLeastCostRoute(int fromnode, int tonode)
        {
            calculationType = 1;
            return doCalculate(fromnode, tonode);
        }

        /// <summary>
        /// Takes the bounding box of the two nodes and grows it on every side by half its larger
        /// side. For nodes at (0,0) and (4,2), the box is 0..4 by 0..2 and d is 4, so the result is
        /// -2..6 by -2..4.
        /// </summary>
        private void setupCalcRectangle(int fromnode, int tonode)
        {
            NetworkNode n1 = Nodes(fromnode);
            NetworkNode n2 = Nodes(tonode);
            if (n1.X < n2.X)
            {
                calcRect.X1 = n1.X;
                calcRect.X2 = n2.X;
            }
            else
            {
                calcRect.X2 = n1.X;
                calcRect.X1 = n2.X;
            }
            if (n1.Y < n2.Y)
            {
                calcRect.Y1 = n1.Y;
                calcRect.Y2 = n2.Y;
            }
            else
            {
                calcRect.Y2 = n1.Y;
                calcRect.Y1 = n2.Y;
            }
            double xd = calcRect.X2 - calcRect.X1;
            double yd = calcRect.Y2 - calcRect.Y1;
            double d = xd > yd ? xd : yd;
            calcRect.X1 -= d / 2;
            calcRect.Y1 -= d / 2;
            calcRect.X2 += d / 2;
            calcRect.Y2 += d / 2;
        }

        private int lastToNode = -1;
        private bool validRoute = true;

        public bool UnMatchFlag
        {
            get
            {
                return unMatchFlag;
            }
        }

        /// <summary>
        /// The search stops when the target is settled or no unsettled node remains. lastToNode
        /// ends as the last node settled, so an unreachable target gives a route to that node with
        /// validRoute false.
        /// </summary>
        private int doCalculate(int fromnode, int tonode)
        {
            lastToNode = -1;
            validRoute = true;
            unMatchFlag = false;
            fromNode = fromnode;
            toNode = tonode;
            matchList.Clear();
            setupCalcRectangle(fromnode, tonode);
            this.clearLabels();
            // Only the start gets label 0. clearLabels set every other node to 9e99, which marks
            // it as not yet reached.
            nodeList[fromNode].permLabel = 0;
            nodeList[fromNode].tempLabel = 0;
            addUnsettled(fromnode);
            int newnode = -1;

            // newnode starts at -1, so the loop runs at least once. When fromnode equals tonode,
            // one pass settles it and the route is empty.
            while (unsettledCounter > 0 && newnode != tonode)
            {

                newnode = extractMinimum(newnode);
                addSettled(newnode);

                relaxNeighbours(newnode);
            }

            if (lastToNode != tonode)
            {
                validRoute = false;
            }
            // populateRoute can also set validRoute to false if walking back fails.
            populateRoute(fromnode, lastToNode);
            return routeLinks.Count;
        }

        public bool IsValidRoute
        {
            get
            {
                return validRoute;
            }
        }

        public int FromNode
        {
            get
            {
                return fromNode;
            }
        }

        /// <summary>
        /// Returns the last settled node, which equals the requested target whenever IsValidRoute
        /// is true.
        /// </summary>
        public int ToNode
        {
            get
            {
                return lastToNode;
            }
        }

        /// <summary>
        /// Settles every node reachable from fromnode using direction costs. Each node's tempLabel
        /// is left as its cost from the start and prevNode as its predecessor. routeLinks is not
        /// rebuilt, and the result is always 1.
        /// </summary>
        public int calculateAllRoutes(int fromnode)
        {
            fromNode = fromnode;
            this.clearLabels();
            Nodes(fromnode).permLabel = 0;
            Nodes(fromnode).tempLabel = 0;
            addUnsettled(fromnode);
            int newnode = fromnode;
            calculationType = 1;
            while (unsettledCounter > 0)
            {
                newnode = extractMinimum(newnode);
                addSettled(newnode);
                relaxNeighbours(newnode);
            }
            return 1;
        }

        /// <summary>
        /// Follows prevNode from to back to from, inserting at the front each link that joins the
        /// current node to its predecessor, so the list ends up in travel order. Direction is 0
        /// when the link is crossed from Node1 to Node2 and 1 otherwise. Direction is written on
        /// the shared link object, so the next route overwrites it.
        /// </summary>
        private void populateRoute(int from, int to)
        {
            try
            {
                routeLinks = new List<NetworkLink>();
                int n = to;
                while (n != from)
                {
                    NetworkLink l;

                    for (int i = 0; i < Nodes(n).LinkCount; i++)
                    {
                        l = Links(Nodes(n).LinkIndex(i));

                        if (l.Node1ID == Nodes(n).prevNode)
                        {
                            l.Direction = 0;
                            routeLinks.Insert(0, l);
                        }
                        if (l.Node2ID == Nodes(n).prevNode)
                        {
                            l.Direction = 1;
                            routeLinks.Insert(0, l);
                        }
                    }
                    n = Nodes(n).prevNode;


                }
            }
            catch (System.Exception e)
            {
                // A failed walk is logged and marks the route invalid. routeLinks keeps the links
                // found before the failure.
                GARLERALogger.LogError("Network.populateRoute", e, "");
                validRoute = false;
            }
        }

        /// <summary>
        /// Must run before each search: it empties both sets and resets every node's labels and
        /// predecessor.
        /// </summary>
        private void clearLabels()
        {
            unsettledCounter = 0;
            settledCounter = 0;
            for (int i = 0; i < nodeCounter; i++)
            {
                nodeList[i].permLabel = -1;
                nodeList[i].tempLabel = 9e99;
                nodeList[i].prevNode = -1;
            }

        }

        /// <summary>
        /// Scans the unsettled set for the smallest tempLabel, and ties go to the earliest entry.
        /// If no label is below 9e99, the result is -1, which removeUnsettled ignores.
        /// </summary>
        private int extractMinimum(int curnode)
        {
            double min = 9e99;
            int ret = -1;
            for (int i = 0; i < unsettledCounter; i++)
            {
                if (nodeList[unSettled[i].Node].tempLabel < min)
                {
                    ret = unSettled[i].Node;
                    min = Nodes(unSettled[i].Node).tempLabel;
                }
            }
            removeUnsettled(ret);
            return ret;
        }

        /// <summary>
        /// Every settled node is recorded as lastToNode, which is how doCalculate learns where the
        /// search stopped.
        /// </summary>
        private void addSettled(int n)
        {
            lastToNode = n;
            settledNodes[settledCounter++] = new NetworkSettled(n);
            if (!firstLinkFlag)
            {
                // Fires when the second node is settled: the link joining the first two settled
                // nodes gives the match value.
                if (settledCounter == 2)
                {
                    firstLinkFlag = true;
                    matchValue = getLinkIJ(0, 1).MatchValue;
                }
            }

        }

        /// <summary>
        /// i and j are positions in the settled order, not node IDs. Returns the first link of
        /// entry i whose other end is entry j, or null when none joins them.
        /// </summary>
        private NetworkLink getLinkIJ(int i, int j)
        {
            for (int k = 0; k < Nodes(settledNodes[i].Node).LinkCount; k++)
            {
                NetworkLink l = Links(Nodes(settledNodes[i].Node).LinkIndex(k));
                if (l.Node1ID == settledNodes[i].Node)
                {
                    if (l.Node2ID == settledNodes[j].Node)
                    {
                        return l;
                    }
                }
                else if (l.Node2ID == settledNodes[i].Node)
                {
                    if (l.Node1ID == settledNodes[j].Node)
                    {
                        return l;
                    }
                }
            }
            return null;
        }

        private void addUnsettled(int n)
        {
            unSettled[unsettledCounter++] = new NetworkSettled(n);
        }

        /// <summary>
        /// Finds the first entry for n and shifts later entries down to keep the array packed. A
        /// node that is not in the set leaves it unchanged.
        /// </summary>
        private void removeUnsettled(int n)
        {
            int i = 0;
            for (i = 0; i < unsettledCounter; i++)
            {
                if (unSettled[i].Node == n)
                {
                    break;
                }
            }
            if (i == unsettledCounter)
            {
                return;
            }
            for (int j = i; j < unsettledCounter - 1; j++)
            {
                unSettled[j] = unSettled[j + 1];
            }
            unsettledCounter--;
        }

        /// <summary>
        /// Joins the match values collected by the last shortest-route search with semicolons, in
        /// the order first seen. The result is empty when none were collected.
        /// </summary>
        public string MatchValues
        {
            get
            {
                StringBuilder b = new StringBuilder();
                for (int i = 0; i < matchList.Count; i++)
                {
                    if (i > 0)
                        b.Append(";");
                    b.Append(matchList[i]);
                }
                return b.ToString();
            }
        }

        /// <summary>
        /// For each link, takes the far end and the cost of crossing in that direction. If the new
        /// total is lower, it becomes the far node's label, this node becomes its predecessor, and
        /// the node joins the unsettled set once.
        /// </summary>
        private void relaxNeighbours(int nd)
        {
            NetworkNode n = Nodes(nd);
            int nn = 0;
            double pcost = 0;
            NetworkLink l;
            for (int i = 0; i < n.LinkCount; i++)
            {
                l = Links(n.LinkIndex(i));

                if (nd == l.Node1ID)
                {
                    nn = l.Node2ID;
                    if (calculationType == 0)
                    {

                        pcost = l.Length;
                    }
                    else
                    {
                        pcost = l.Cost12;
                    }
                }
                else
                {
                    // The match check runs only in shortest mode and only when a link is left
                    // through its Node2 end.
                    nn = l.Node1ID;
                    if (calculationType == 0)
                    {

                        pcost = l.Length;
                        if (checkMatch)
                        {
                            // A link is accepted when either match value contains the other. For
                            // example, "A1" passes "A1B", and an empty value on either side always
                            // passes. A refused link costs 9e99, and for ordinary labels that
                            // total never lowers any label; unMatchFlag records that a link was
                            // refused.
                            if (l.MatchValue.IndexOf(matchValue) == -1 && matchValue.IndexOf(l.MatchValue) == -1)
                            {
                                pcost = 9e99;
                                unMatchFlag = true;
                            }
                            else
                            {
                                if (!matchList.Contains(l.MatchValue))
                                {
                                    matchList.Add(l.MatchValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        pcost = l.Cost21;
                    }
                }
                // Settled nodes already hold their final label, so they are skipped.
                if (!settledContains(nn))
                {
                    if (Nodes(nn).tempLabel > Nodes(nd).tempLabel + pcost)
                    {
                        Nodes(nn).tempLabel = Nodes(nd).tempLabel + pcost;
                        Nodes(nn).prevNode = nd;
                        if (!unSettledContains(nn))
                        {

                            addUnsettled(nn);
                        }
                    }
                }





            }
        }
        /// <summary>
        /// Both membership tests scan linearly, so each relaxation costs time in proportion to the
        /// size of the sets.
        /// </summary>
        private bool settledContains(int n)
        {
            for (int i = 0; i < settledCounter; i++)
            {
                if (settledNodes[i].Node == n)
                {
                    return true;
                }
            }
            return false;
        }

        private bool unSettledContains(int n)
        {
            for (int i = 0; i < unsettledCounter; i++)
            {
                if (unSettled[i].Node == n)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the current routeLinks as a line shapefile with one straight Node1-to-Node2
        /// feature per link, whatever the travel direction. The .dbf gets an id field holding each
        /// link's position in the route.
        /// </summary>
        private void dumpToShape(String shp)
        {
            String shx = shp.Substring(0, shp.Length - 3) + "shx";

            FileStream shpStream = new FileStream(shp, FileMode.Create);
            FileStream shxStream = new FileStream(shx, FileMode.Create);
            routeShp.Create(shp, (int)Geometry.eGeometryTypes.gtLine, shpStream, shxStream);

            String dbf = shp.Substring(0, shp.Length - 3) + "dbf";
            routeDbf.Create("N", dbf);
            AttributeField a = new AttributeField();
            a.FieldName = "id";
            routeDbf.AddField(a);
            for (int i = 0; i < routeLinks.Count; i++)
            {
                Feature f = new Feature(3);
               
                Geometry geom = new Geometry(3, 2);
                NetworkLink l = routeLinks[i];
                geom.AddCoordinate(Nodes(l.Node1ID).X, Nodes(l.Node1ID).Y);
                geom.AddCoordinate(Nodes(l.Node2ID).X, Nodes(l.Node2ID).Y);
                f.Geometries.Add(geom);
                routeShp.appendFeature(f);

                routeDbf.Append();
                routeDbf.setFieldValue("id", Convert.ToString(i));

            }
            shpStream.Close();
            shxStream.Close();
        }



        /// <summary>
        /// Runs a least-cost route and adds Cost12 or Cost21 for each link according to the
        /// Direction set by populateRoute. An unreachable target gives the sum up to the last
        /// settled node, and an exception is logged and gives 0.
        /// </summary>
        private double polyDistance(int nfrom, int nto)
        {
            try
            {
                double d = 0;
                calcLeastCostRoute(nfrom, nto);
                for (int i = 0; i < routeLinks.Count; i++)
                {
                    NetworkLink link = routeLinks[i];
                    if (link.Direction == 0)
                    {
                        d += link.Cost12;
                    }
                    else
                    {
                        d += link.Cost21;
                    }
                }
                return d;
            }
            catch (System.Exception e)
            {
                GARLERALogger.LogError("Network.polyDistance", e, "");
                return 0;
            }
        }
    }
}
