<?xml version="1.0" encoding="UTF-8"?>
<tileset name="Water" tilewidth="32" tileheight="32">
 <image source="Tiles.png" width="64" height="32"/>
 <tile id="0">
  <properties>
   <property name="Name" value="Still"/>
  </properties>
 </tile>
 <tile id="1">
  <properties>
   <property name="Animated" value="1,0"/>
  </properties>
 </tile>
</tileset>
