<?xml version="1.0" encoding="UTF-8"?>
<tileset name="Tiles" tilewidth="32" tileheight="32">
 <image source="Tiles.png" width="64" height="32"/>
 <tile id="1">
  <properties>
   <property name="Name" value="OpenDoorDown"/>
  </properties>
 </tile>
</tileset>
